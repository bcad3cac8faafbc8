/*
 * AddValidatorAttribute puts a validator's non-default settings on the control as JSON for use in
 * the browser. DoValidate runs the same rules on the server and returns the first failure it
 * finds.
 */
using Privobex.Data;
using Privobex.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

#nullable disable
namespace Privobex.Web.Controls
{
  internal static class ISimpleValidatorExtensions
  {
    /// <summary>
    /// Each setting is written only when it differs from its default, and ServerValidate is sent
    /// only as a true flag; with nothing set, no attribute is added.
    /// </summary>
    public static void AddValidatorAttribute(this ISimpleValidatorEx validator)
    {
      Dictionary<string, object> source = new Dictionary<string, object>(10);
      if (!string.IsNullOrEmpty(validator.FieldName))
        source.Add("FieldName", validator.FieldName);
      if (validator.Required)
        source.Add("Required", true);
      if (validator.MaxLength > 0)
        source.Add("MaxLength", validator.MaxLength);
      if (validator.Type != ValidationType.Any)
        source.Add("Type", (int) validator.Type);
      string pattern = validator.Pattern;
      if (!string.IsNullOrEmpty(pattern))
        source.Add("Pattern", pattern);
      string message = validator.Message;
      if (!string.IsNullOrEmpty(message))
        source.Add("Message", message);
      if (validator.ServerValidate != null)
        source.Add("ServerValidate", true);
      if (!source.Any())
        return;
      validator.SetAttribute("data-ahvalidator", TalroVel.Util.JavaScript.ToJson(source));
    }

    public static ValidationResults DoValidate(this ISimpleValidatorEx validator)
    {
      string fieldName = validator.FieldName ?? "Field";
      string value = validator.Value;
      // Checks run in a fixed order (required, length, integer, number, pattern, then the server
      // delegate), and the first failure wins. Message, when set, replaces every default text.
      // With Message and FieldName null, MaxLength 5 and value "abcdefg", the result is "Field
      // exceeds maximum length of 5.".
      if (validator.Required && string.IsNullOrEmpty(value))
        return new ValidationResults(false, validator.Message ?? fieldName + " is required.");
      // An empty value skips every format check; ServerValidate runs for it only when
      // ServerValidateIfNullOrEmpty is set.
      if (!string.IsNullOrEmpty(value))
      {
        // A null MaxLength makes both lifted comparisons false, so no length limit applies.
        int? maxLength = validator.MaxLength;
        if (maxLength > 0 && value.Length > maxLength)
          return new ValidationResults(false, validator.Message ?? fieldName + " exceeds maximum length of " + maxLength + ".");
        if (validator.Type == ValidationType.Integer && !int.TryParse(value, out _))
          return new ValidationResults(false, validator.Message ?? fieldName + " must be an integer.");
        if (validator.Type == ValidationType.Double && !double.TryParse(value, out _))
          return new ValidationResults(false, validator.Message ?? fieldName + " must be a number.");
        string pattern = validator.Pattern;
        // The pattern is grouped and anchored so it must match the whole value, not just a part of
        // it, whatever alternation it holds.
        if (!string.IsNullOrEmpty(pattern) && !Regex.IsMatch(value, "^(?:" + pattern + ")$"))
          return new ValidationResults(false, validator.Message ?? fieldName + " has an invalid format.");
        if (validator.ServerValidate != null)
          return validator.ServerValidate(value);
      }
      else if (validator.ServerValidateIfNullOrEmpty && validator.ServerValidate != null)
        return validator.ServerValidate(value);
      return new ValidationResults();
    }
  }
}
