/*
 * Routes calls on a MarshalByRefObject through a .NET remoting RealProxy: the constructor keeps
 * the wrapped instance and builds its transparent proxy, and each call made on that proxy reaches
 * Invoke as a message. Invoke rejects construction and non-method messages, then asks
 * ShouldProxyExecute whether the call goes to the subclass's ProxyExecute or to LocalExecute,
 * which runs it directly on the wrapped instance. The decision comes from
 * ShouldProxyExecuteAttribute on the method, on the property of an accessor, or on the declaring
 * type. Without an attribute, calls go to ProxyExecute, except special-name members and members
 * first declared on object or MarshalByRefObject.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Privobex.Proxies
{
    /// <summary>
    /// Base class for proxying objects / creating software tunnels.
    /// T must inherit from MarshalByRefObject.
    /// </summary>
    public abstract class ObjectProxyBase : RealProxy
    {
        /// <summary>
        /// Both constructors here are private or internal, so only types in this assembly can
        /// derive from this class.
        /// </summary>
        private ObjectProxyBase() { }
        internal ObjectProxyBase(Type classToProxy) : base(classToProxy) { }
    }

    /// <summary>
    /// Base class for proxying objects / creating software tunnels.
    /// T must inherit from MarshalByRefObject.
    /// </summary>
    public abstract class ObjectProxyBase<T> : ObjectProxyBase where T : MarshalByRefObject
    {
        /// <summary>
        /// The wrapped instance that local calls and field access run against.
        /// </summary>
        protected readonly T RealObject;
        /// <summary>
        /// Typed as T, but calls made on it arrive at Invoke instead of reaching RealObject.
        /// </summary>
        protected readonly T ProxiedObject;

        /// <summary>
        /// Subclasses supply the path for calls that ShouldProxyExecute selects and return the
        /// reply message that the caller of ProxiedObject receives.
        /// </summary>
        protected abstract IMethodReturnMessage ProxyExecute(IMethodCallMessage methodCallMessage);

        private ObjectProxyBase(Type classToProxy) : base(classToProxy) { }
        /// <summary>
        /// ctor_GetType runs before the base constructor, so a null argument throws before it can
        /// be given a null type; the proxy takes the instance's runtime type, not T.
        /// </summary>
        protected ObjectProxyBase(T objectToProxy) : this(ctor_GetType(objectToProxy)) 
        {            
            if (objectToProxy == null) throw new ArgumentNullException("objectToProxy");
            RealObject = objectToProxy;
            ProxiedObject = (T)this.GetTransparentProxy();
        }
        private static Type ctor_GetType(object objectToProxy)
        {
            if (objectToProxy == null) throw new ArgumentNullException("objectToProxy");
            return objectToProxy.GetType();
        }

        protected virtual bool ShouldProxyExecute(MethodInfo minf)
        {
            // GetBaseDefinition makes an override look up its attributes on the type that first
            // declared the method.
            var baseType = minf.GetBaseDefinition().DeclaringType;
            var typeAttribute = baseType.GetCustomAttribute<ShouldProxyExecuteAttribute>();
            bool forceProxyExecution = true;
            if (typeAttribute != null) forceProxyExecution = typeAttribute.ForceProxyExecution;

            var attrs = minf.GetCustomAttributes(typeof(ShouldProxyExecuteAttribute), false);
            // An attribute placed directly on the method outranks every other rule.
            if (attrs != null && attrs.Length > 0) return ((ShouldProxyExecuteAttribute)attrs.First()).ForceProxyExecution;
            
            if (minf.IsSpecialName)
            {
                // Both prefixes are four characters long, so Substring(4) gives the property name,
                // e.g. get_Count gives Count; other special names skip this lookup.
                if (minf.Name.StartsWith("get_") || minf.Name.StartsWith("set_"))
                {
                    var propInfo = baseType.GetProperty(minf.Name.Substring(4), 
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (propInfo != null)
                    {
                        attrs = propInfo.GetCustomAttributes(typeof(ShouldProxyExecuteAttribute), false);
                        if (attrs != null && attrs.Length > 0) return ((ShouldProxyExecuteAttribute)attrs.First()).ForceProxyExecution;
                    }
                }
            }

            // The type-level flag applies only here, e.g. an unattributed get_Name on a class
            // marked false returns false, and an unattributed ToString returns false even when
            // overridden, because its base definition is on object.
            if (minf.IsSpecialName || baseType == typeof(object) || baseType == typeof(MarshalByRefObject)) return false;
            return forceProxyExecution;            
        }

        public override IMessage Invoke(IMessage msg)
        {
            if (msg is IConstructionCallMessage) throw new NotSupportedException("Proxy Instantiating of a ProxyableObject is not supported; instead, the ProxyableObject must first be created and then proxied with its own CreateProxy() method.");
            if (!(msg is IMethodCallMessage)) throw new NotSupportedException("IMessage of type '" + msg.GetType().ToString() + "' is not supported");
            var methodCallMessage = (IMethodCallMessage)msg;

            // The cast holds because construction messages were rejected above, leaving method
            // calls.
            var minfo = (MethodInfo)methodCallMessage.MethodBase;
            
            if (!this.ShouldProxyExecute(minfo)) return this.LocalExecute(methodCallMessage);

            return this.ProxyExecute(methodCallMessage);            
        }

        private IMethodReturnMessage LocalExecute(IMethodCallMessage methodCallMessage)
        {
            var minfo = methodCallMessage.MethodBase;
            object retObj = null;
            var args = methodCallMessage.Args;

            // Remoting turns field reads and writes on a proxied MarshalByRefObject into calls to
            // object's FieldGetter and FieldSetter, whose arguments are the declaring type's full
            // name, the field name and the value.
            if (minfo.DeclaringType == typeof(object))
            {
                if (minfo.Name == "FieldGetter" || minfo.Name == "FieldSetter")
                {
                    var typeName = (string)methodCallMessage.Args[0];
                    var fieldName = (string)methodCallMessage.Args[1];
                    var fieldSetValue = methodCallMessage.Args[2];

                    var type = this.RealObject.GetType();
                    // Walks from the runtime type up the base chain to the type named in the
                    // message, because a private field is found only on its own declaring type.
                    for (; type != null; type = type.BaseType) if (type.FullName.Equals(typeName)) break;
                    if (type == null) throw new ProxyException(string.Format("Base Type '{0}' not found in '{1}'.", typeName, this.RealObject.GetType()));

                    var fieldInfo = type.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                    if (fieldInfo == null) throw new ProxyException(string.Format("Field {0} not found on type {1}", fieldName, this.RealObject.GetType()));
                    if (minfo.Name == "FieldGetter")
                    {
                        // FieldGetter returns the value through its by-ref third argument, so it
                        // is written into args for the reply to carry.
                        args[2] = fieldInfo.GetValue(this.RealObject);
                    }
                    else if (minfo.Name == "FieldSetter")
                    {
                        fieldInfo.SetValue(this.RealObject, fieldSetValue);
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    // retObj stays null because both field calls return nothing.
                    return new ReturnMessage(retObj, args, args.Length, null, methodCallMessage);
                }
            }

            try
            {
                // Reflection writes ref and out results back into args, which the reply below
                // passes back to the caller.
                retObj = minfo.Invoke(this.RealObject, args);
            }
            catch (Exception invokeException)
            {
                // The exception is passed back in the return message and not thrown here; one the
                // method itself threw is unwrapped from its TargetInvocationException.
                return new ReturnMessage(invokeException is TargetInvocationException { InnerException: { } inner } ? inner : invokeException, methodCallMessage);
            }

            return new ReturnMessage(retObj, args, args.Length, null, methodCallMessage);
        }
    }
}
