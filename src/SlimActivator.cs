/*
 * Builds and caches one creation delegate per type by emitting IL that calls the parameterless
 * constructor, or that returns a zeroed value when a struct has none. Every public entry point
 * ends in GetFactory, which fetches the cached entry from a shared ConcurrentDictionary. It then
 * checks the caller's permission for non-public constructors on each call, so one cached delegate
 * serves callers with either setting.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Reflection.Emit;

namespace Privobex
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("Use System.Activator instead.")]
    public static class SlimActivator
    {
        /// <summary>
        /// Pairs the compiled Func of the type, stored untyped, with whether the constructor it
        /// calls is non-public; for a struct built without a constructor the flag is false.
        /// </summary>
        private readonly struct CachedDelegate
        {
            public CachedDelegate(Delegate d, bool nonPublic)
            {
                this.Delegate = d;
                this.NonPublic = nonPublic;
            }
            public Delegate Delegate { get; }
            public bool NonPublic { get; }
        }

        /// <summary>
        /// Keyed by type and shared by all threads; entries are only added, never removed.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, CachedDelegate> cache = new ConcurrentDictionary<Type, CachedDelegate>();

        public static object CreateInstance(Type type)
        {
            return GetFactory(type).Invoke();
        }
        public static T CreateInstance<T>() where T : new()
        {
            return GetFactory<T>().Invoke();
        }
        public static object CreateInstance(Type type, bool allowNonPublicConstructor)
        {
            return GetFactory(type, allowNonPublicConstructor).Invoke();
        }
        public static T CreateInstance<T>(bool allowNonPublicConstructor) where T : new()
        {
            return GetFactory<T>(allowNonPublicConstructor).Invoke();
        }
        public static Func<object> GetFactory(Type type)
        {
            return GetFactory(type, false);
        }
        public static Func<object> GetFactory(Type type, bool allowNonPublicConstructor)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            // Under contention GetOrAdd may run CreateFactory more than once for a type, but only
            // one result is stored; if CreateFactory throws, nothing is cached and a later call
            // tries again.
            var cached = cache.GetOrAdd(type, CreateFactory);
            if (cached.NonPublic && !allowNonPublicConstructor)
                throw new ArgumentException(type.Name + " does not have a public parameterless constructor.");

            return (Func<object>)cached.Delegate;
        }
        public static Func<T> GetFactory<T>() where T : new()
        {
            return GetFactory<T>(false);
        }
        public static Func<T> GetFactory<T>(bool allowNonPublicConstructor)
        {
            // Shares cache entries with the non-generic overload; this overload has no new()
            // constraint, so a class without a parameterless constructor reaches CreateFactory and
            // throws ArgumentException there.
            var cached = cache.GetOrAdd(typeof(T), CreateFactory);
            if (cached.NonPublic && !allowNonPublicConstructor)
                throw new ArgumentException(typeof(T).Name + " does not have a public parameterless constructor.");

            return (Func<T>)cached.Delegate;
        }

        /// <summary>
        /// Throws when a class has no parameterless instance constructor, public or not; a struct
        /// without one is created as its default value.
        /// </summary>
        private static CachedDelegate CreateFactory(Type type)
        {
            // EmptyTypes selects only the parameterless overload, and the Instance flag leaves out
            // the static constructor.
            var constructorInfo = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, System.Type.EmptyTypes);
            if (constructorInfo == null && !type.IsValueType)
                throw new ArgumentException(type.Name + " does not have a parameterless constructor.");

            // Passing the type as owner lets the emitted body reach the type's non-public members,
            // which is what makes a private constructor callable; the method takes no parameters
            // and returns the type.
            var constructorDelegate = new DynamicMethod(string.Empty, type, null, type);
            var constructorIL = constructorDelegate.GetILGenerator(16);
            if (constructorInfo != null)
            {
                constructorIL.Emit(OpCodes.Newobj, constructorInfo);
            }
            else
            {
                // Used only for a struct with no parameterless constructor: a local is
                // zero-initialised with initobj and loaded, giving the same value as default of
                // the type.
                var value = constructorIL.DeclareLocal(type);
                constructorIL.Emit(OpCodes.Ldloca_S, value);
                constructorIL.Emit(OpCodes.Initobj, type);
                constructorIL.Emit(OpCodes.Ldloc, value);
            }
            constructorIL.Emit(OpCodes.Ret);

            // The Func type is built at run time so it matches the dynamic method's return type,
            // which CreateDelegate requires.
            var delegateType = typeof(Func<>).MakeGenericType(type);
            // The flag is taken from the constructor's own accessibility.
            return new CachedDelegate(constructorDelegate.CreateDelegate(delegateType), constructorInfo is { IsPublic: false });
        }
    }
}
