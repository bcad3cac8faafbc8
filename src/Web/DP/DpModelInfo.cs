/*
 * Builds client-side model metadata from a model type by reflection. Each public property with a
 * computed attribute gives a computed entry whose script body comes from the attribute. Each
 * property gives a validator map that combines the attribute's own settings with a numeric type
 * code. Only properties whose map ends up non-empty are listed. DpControlBase.T uses the result to
 * fill the startup payload.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Privobex.Web.Controls;
using Newtonsoft.Json.Linq;

namespace Privobex.Web.DP
{
    internal struct DpModelInfo
    {
        public IEnumerable<DpComputedProperty> Computeds;
        public IEnumerable<DpValidatedProperty> Validators;

        public static DpModelInfo Get(Type modelType)
        {
            // A Nullable<T> model is examined as T.
            var underlyingType = Nullable.GetUnderlyingType(modelType);
            if (underlyingType != null)
                modelType = underlyingType;

            var computed = new List<DpComputedProperty>();
            var validated = new List<DpValidatedProperty>();

            foreach (var prop in modelType.GetProperties())
            {
                var computedAttr = prop.GetCustomAttribute<DpComputedAttribute>();
                if (computedAttr != null)
                {
                    computed.Add(new DpComputedProperty
                    {
                        Name = prop.Name,
                        Computed = TalroVel.Util.JavaScript.Literal("function(){" + computedAttr.Expression + "}")
                    });
                }

                var validator = new Dictionary<string, object>();
                // The attribute writes its settings into the map first, and the type code below is
                // added on top.
                prop.GetCustomAttribute<DpValidateAttribute>()?.ApplyToJsonValidator(validator);

                var propType = prop.PropertyType;

                if (propType != null)
                {
                    // The code depends on the declared property type: int gives 1, float or
                    // decimal gives 2, DateTime gives 3, bool gives 4, all with their nullable
                    // forms except bool. Any other type adds no code.
                    if (propType == typeof(int) || propType == typeof(int?))
                        validator["Type"] = 1;
                    else if (propType == typeof(float) || propType == typeof(float?) || propType == typeof(decimal) || propType == typeof(decimal?))
                        validator["Type"] = 2;
                    else if (propType == typeof(DateTime) || propType == typeof(DateTime?))
                        validator["Type"] = 3;
                    else if (propType == typeof(bool))
                        validator["Type"] = 4;
                }

                // A property with neither a validation attribute nor a mapped type is left out
                // entirely.
                if (validator.Count > 0)
                {
                    validated.Add(new DpValidatedProperty
                    {
                        Name = prop.Name,
                        Validator = validator
                    });
                }
            }

            return new DpModelInfo
            {
                Computeds = computed,
                Validators = validated
            };
        }
    }
}
