/*
 * Turns a validator's settings into a JSON data attribute on its element, and runs the same checks
 * on the server. EnsureAhValidatorAttribute writes only the settings that are set, and sends the
 * server callbacks and the custom message only as true flags. DoValidateAsync runs the built-in
 * checks in a fixed order and stops at the first failure. It then runs a server callback when the
 * value is non-empty or ServerValidateIfNullOrEmpty is set, and writes any failing result as JSON
 * to a second data attribute.
 */
using System.Text.RegularExpressions;
using static Privobex.TalroVel.Util;

namespace Privobex.Web.Controls;

internal static class AhValidatorExtensions
{
    public static void EnsureAhValidatorAttribute(this ISimpleValidatorEx validator)
    {
        // The attribute is stored on Element.Attributes, so a validator that is not an Element
        // gets no attribute.
        if (validator.Disabled || validator is not Element target)
            return;

        var config = new Dictionary<string, object?>(10);

        // Keys come from nameof, so the JSON uses the property names as they stand, such as
        // "FieldName" and "Required".
        if (!string.IsNullOrEmpty(validator.FieldName))
            config.Add(nameof(validator.FieldName), validator.FieldName);
        if (validator.Required)
            config.Add(nameof(validator.Required), true);
        // A null MaxLength counts as 0 here, so null, zero and negative limits are all left out.
        if (validator.MaxLength.GetValueOrDefault() > 0)
            config.Add(nameof(validator.MaxLength), validator.MaxLength);
        if (validator.Type != ValidationType.None)
            config.Add(nameof(validator.Type), (int)validator.Type);
        if (!string.IsNullOrEmpty(validator.Pattern))
            config.Add(nameof(validator.Pattern), validator.Pattern);
        // Delegates and the message text are not serialized; only their presence is flagged.
        if (validator.ServerValidate != null)
            config.Add(nameof(validator.ServerValidate), true);
        if (validator.ValueValidationMessage != null)
            config.Add(nameof(validator.ValueValidationMessage), true);
        if (validator.ServerValidateAsync != null)
            config.Add(nameof(validator.ServerValidateAsync), true);

        if (config.Count > 0)
        {
            target.Attributes["data-ahvalidator"] = JavaScript.ToJson(config);
        }
    }

    public static async Task<ValidationResults> DoValidateAsync(this ISimpleValidatorEx validator)
    {
        if (validator.Disabled)
            return true;

        var fieldName = validator.FieldName ?? "Field";
        var value = validator.Value;

        var result = validateValue();

        // Server callbacks run only after the built-in checks pass. With Required off, an empty
        // value passes and skips them unless ServerValidateIfNullOrEmpty is set.
        if (result.IsValid && (!string.IsNullOrEmpty(value) || validator.ServerValidateIfNullOrEmpty))
        {
            // When both callbacks are set, only the async one runs.
            if (validator.ServerValidateAsync != null)
            {
                result = await validator.ServerValidateAsync(value);
            }
            else if (validator.ServerValidate != null)
            {
                result = validator.ServerValidate(value);
            }

            // A failure without a message gets a fallback, e.g. "Email is invalid." when FieldName
            // is "Email".
            if (!result.IsValid && string.IsNullOrEmpty(result.Message))
            {
                result = new ValidationResults(false, AH.CoalesceString(validator.ValueValidationMessage, fieldName + " is invalid."));
            }
        }

        if (!result.IsValid)
        {
            // A passing result leaves any earlier results attribute in place.
            validator.Attributes["data-ahvalidationresults"] = JavaScript.ToJson(result);
        }

        return result;

        ValidationResults validateValue()
        {
            // Only Required can fail an empty value; every other check is skipped for it.
            if (validator.Required && string.IsNullOrEmpty(value))
                return new ValidationResults(false, fieldName + " is required.");

            if (!string.IsNullOrEmpty(value))
            {
                if (validator.MaxLength > 0 && value.Length > validator.MaxLength)
                    return new ValidationResults(false, AH.CoalesceString(validator.ValueValidationMessage, fieldName + " exceeds maximum length of " + validator.MaxLength + "."));

                // Example: "12.5" fails the Integer check but passes the Double one.
                if (validator.Type == ValidationType.Integer && !int.TryParse(value, out _))
                    return new ValidationResults(false, AH.CoalesceString(validator.ValueValidationMessage, fieldName + " must be an integer."));

                if (validator.Type == ValidationType.Double && !double.TryParse(value, out _))
                    return new ValidationResults(false, AH.CoalesceString(validator.ValueValidationMessage, fieldName + " must be a number."));

                // The pattern is grouped and anchored at both ends, so it must match the whole
                // value; "a|b" becomes "^(?:a|b)$".
                if (!string.IsNullOrEmpty(validator.Pattern) && !Regex.IsMatch(value, "^(?:" + validator.Pattern + ")$"))
                    return new ValidationResults(false, AH.CoalesceString(validator.ValueValidationMessage, fieldName + " has an invalid format."));
            }

            return true;
        }
    }
}
