/*
 * Records a reflected parameter's name, type and default value, plus whether the caller marked it
 * as an output.
 */
using System;
using System.Reflection;
using Privobex.Data;

namespace Privobex.Web.Handlers.Api
{
    internal sealed class ApiMethodParameterInfo
    {
        public ApiMethodParameterInfo(ParameterInfo p, bool isOut = false)
        {
            this.Name = p.Name;
            this.Type = p.ParameterType;
            this.HasDefaultValue = p.HasDefaultValue;
            if (p.HasDefaultValue)
                this.DefaultValue = p.DefaultValue;
            this.IsOut = isOut;
        }

        public string Name { get; }
        public Type Type { get; }
        /// <summary>
        /// YNIndicator, nullable or not, is exposed as string; every other type is kept as is, so
        /// YNIndicator? gives string while int? stays int?.
        /// </summary>
        public Type SoapType => (Nullable.GetUnderlyingType(this.Type) ?? this.Type) == typeof(YNIndicator) ? typeof(string) : this.Type;
        public object DefaultValue { get; }
        public bool HasDefaultValue { get; }
        public bool IsOut { get; }
        /// <summary>
        /// Unwraps a nullable before taking the name, so int? gives "Int32".
        /// </summary>
        public string FriendlyTypeName => (Nullable.GetUnderlyingType(this.Type) ?? this.Type).Name;
    }
}
