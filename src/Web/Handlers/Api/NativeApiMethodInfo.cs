/*
 * Describes a static method that stands for a stored procedure: its description and remarks text,
 * its parameters with output flags, and the kind of value it returns. Parameter metadata is read
 * once in the constructor, while the return kind is worked out on each read. Invoke builds the
 * argument array by parameter name from a dictionary and calls the method without an instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Privobex.Data;

namespace Privobex.Web.Handlers.Api
{
    internal sealed class NativeApiMethodInfo
    {
        private readonly Type dbOutputsType;
        private readonly Type tablesType;

        public NativeApiMethodInfo(StoredProcInfo info, Type dbOutputsType, Type tablesType, MethodInfo method)
        {
            this.dbOutputsType = dbOutputsType;
            this.tablesType = tablesType;
            this.Description = info.Description_Text;
            this.Remarks = info.Remarks_Text;
            this.Method = method;

            // Output names come from a comma list with empty entries dropped, and they match
            // parameter names ignoring case; "Total,,count" flags parameters named total and
            // Count. A null list flags none.
            var outParams = info.OutputPropertyNames_Csv?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            this.Parameters = Array.AsReadOnly(
                this.Method.GetParameters()
                    .Select(p => new ApiMethodParameterInfo(p, outParams?.Contains(p.Name, StringComparer.OrdinalIgnoreCase) == true))
                    .ToArray()
            );
        }

        public string Name => this.Method.Name;
        public string Description { get; }
        public string Remarks { get; }
        public MethodInfo Method { get; }
        public NativeApiMethodReturnType ReturnType
        {
            get
            {
                var t = this.Method.ReturnType;

                // Checked in order: void, then IList<T>, then nested types; anything left, such as
                // int or string, counts as OutParameter.
                if (t == typeof(void))
                    return NativeApiMethodReturnType.Void;
                // Only a return type that is exactly IList<T> counts as Table; List<T> or an array
                // falls through to the later checks.
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>))
                    return NativeApiMethodReturnType.Table;
                // Set and Row are told apart only by which of the two given types declares the
                // nested return type.
                if (t.IsNested && t.DeclaringType == dbOutputsType)
                    return NativeApiMethodReturnType.Set;
                if (t.IsNested && t.DeclaringType == tablesType)
                    return NativeApiMethodReturnType.Row;
                return NativeApiMethodReturnType.OutParameter;
            }
        }
        public ReadOnlyCollection<ApiMethodParameterInfo> Parameters { get; }

        public object Invoke(IReadOnlyDictionary<string, object> args)
        {
            var arr = this.MapArguments(args);
            try
            {
                return this.Method.Invoke(null, arr);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrow the actual exception from the method.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Walks the method's own parameters in order, so dictionary keys that match no parameter
        /// are ignored. A missing name gets the parameter's default value when it has one, and null
        /// otherwise. For (int a, int b = 5), args {a: 1} give [1, 5], and an empty dictionary
        /// gives [null, 5].
        /// </summary>
        private object[] MapArguments(IReadOnlyDictionary<string, object> args)
        {
            var parameters = this.Method.GetParameters();
            var arr = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var param = parameters[i];
                // Key matching follows the dictionary's own comparer, so case sensitivity depends
                // on how the caller built it.
                if (!args.TryGetValue(param.Name, out var value))
                {
                    if (param.HasDefaultValue)
                        value = param.DefaultValue;
                    else
                        value = null;
                }

                arr[i] = value;
            }

            return arr;
        }
    }
}
