using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Privobex.Data;

namespace Privobex.Web.Handlers.Api
{
    /// <summary>
    /// Describes one callable API method, built from stored procedure metadata and bound to a
    /// public static method found by reflection.
    /// </summary>
    internal sealed class ApiMethodInfo
    {
        private static Type dbOutputsType;
        private static Type tablesType;
        private static Func<IEnumerable<StoredProcInfo>> getStoredProcInfo;

        /// <summary>
        /// Both caches are lazy so Initialize must run before the first access; afterwards the
        /// captured types and callback are no longer read.
        /// </summary>
        private static Lazy<ReadOnlyDictionary<string, ApiMethodInfo>> allMethods = new(GetApiMethods);
        private static Lazy<ReadOnlyDictionary<string, MethodInfo>> allDbMethods = new(GetDbMethods);

        private ApiMethodInfo(StoredProcInfo info)
        {
            this.Description = info.Description_Text;
            this.Remarks = info.Remarks_Text;
            
            // The following line will throw a KeyNotFoundException if the database stored procedure
            // information does not match an actual method. That exception is intentionally not caught
            // so that a version mismatch is easy to spot.
            this.Method = allDbMethods.Value[info.StoredProc_Name];

            // Names listed in the CSV mark which method parameters are output values; a null CSV
            // leaves every parameter as input.
            var outParams = info.OutputPropertyNames_Csv?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            this.Parameters = Array.AsReadOnly(
                this.Method.GetParameters()
                    .Select(p => new ApiMethodParameterInfo(p, outParams?.Contains(p.Name, StringComparer.OrdinalIgnoreCase) == true))
                    .ToArray()
            );
        }

        public static ReadOnlyDictionary<string, ApiMethodInfo> Methods => allMethods.Value;

        public string Name => this.Method.Name;
        public string Description { get; }
        public string Remarks { get; }
        public MethodInfo Method { get; }
        public ApiMethodReturnType ReturnType
        {
            get
            {
                var t = this.Method.ReturnType;

                if (t == typeof(void))
                    return ApiMethodReturnType.Void;
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>))
                    return ApiMethodReturnType.Table;
                // Set and Row are told apart only by which of the two registered types declares
                // the nested return type, so both must be supplied to Initialize.
                if (t.IsNested && t.DeclaringType == dbOutputsType)
                    return ApiMethodReturnType.Set;
                if (t.IsNested && t.DeclaringType == tablesType)
                    return ApiMethodReturnType.Row;
                // Any other return type falls through to OutParameter.
                return ApiMethodReturnType.OutParameter;
            }
        }
        public ReadOnlyCollection<ApiMethodParameterInfo> Parameters { get; }

        /// <summary>
        /// Arguments are matched to parameters by name, and any extra keys in args are ignored.
        /// </summary>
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
        /// Must be called before Methods is first read; the later lazy lookups read these fields.
        /// </summary>
        internal static void Initialize(Type dbOutputsType, Type tablesType, Func<IEnumerable<StoredProcInfo>> getStoredProcInfo)
        {
            ApiMethodInfo.dbOutputsType = dbOutputsType;
            ApiMethodInfo.tablesType = tablesType;
            ApiMethodInfo.getStoredProcInfo = getStoredProcInfo;
        }

        private static ReadOnlyDictionary<string, MethodInfo> GetDbMethods()
        {
            // Methods are taken from the type that declares dbOutputsType. Overloads share a name,
            // so only the first one of each group is kept, and obsolete methods never become API
            // methods.
            var grouped = dbOutputsType.DeclaringType
                .GetMethods(BindingFlags.Static | BindingFlags.Public)
                .Where(m => m.GetCustomAttribute<ObsoleteAttribute>() == null)
                .GroupBy(m => m.Name);

            return new ReadOnlyDictionary<string, MethodInfo>(
                grouped
                    .ToDictionary(m => m.Key, m => m.First(), StringComparer.OrdinalIgnoreCase)
            );
        }
        private static ReadOnlyDictionary<string, ApiMethodInfo> GetApiMethods()
        {
            // Procedures flagged internal are skipped. Two procedures whose names differ only by
            // case make ToDictionary throw.
            return new ReadOnlyDictionary<string, ApiMethodInfo>(
                getStoredProcInfo()
                    .Where(s => !s.Internal_Indicator)
                    .Select(s => new ApiMethodInfo(s))
                    .ToDictionary(m => m.Name, StringComparer.OrdinalIgnoreCase)
            );
        }
        private object[] MapArguments(IReadOnlyDictionary<string, object> args)
        {
            var parameters = this.Method.GetParameters();
            var arr = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var param = parameters[i];
                if (!args.TryGetValue(param.Name, out var value))
                {
                    // A missing argument becomes the declared default, or null otherwise; null for
                    // a non-nullable value type makes Invoke throw.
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
