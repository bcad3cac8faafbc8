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
    public static void AddValidatorAttribute(this ISimpleValidatorEx validator)
    {
      Dictionary<string, object> source = new Dictionary<string, object>(10);
      if (!string.IsNullOrEmpty(validator.FieldName))
        source.Add("FieldName", (object) validator.FieldName);
      if (validator.Required)
        source.Add("Required", (object) true);
      int? maxLength = validator.MaxLength;
      int num = 0;
      // MaxLength is emitted only when it is set and positive; null or 0 means no limit.
      if (maxLength.GetValueOrDefault() > num & maxLength.HasValue)
        source.Add("MaxLength", (object) validator.MaxLength);
      if (validator.Type != ValidationType.Any)
        source.Add("Type", (object) (int) validator.Type);
      string pattern = validator.Pattern;
      if (!string.IsNullOrEmpty(pattern))
        source.Add("Pattern", (object) pattern);
      string message = validator.Message;
      if (!string.IsNullOrEmpty(message))
        source.Add("Message", (object) message);
      if (validator.ServerValidate != null)
        source.Add("ServerValidate", (object) true);
      // With no rules set, no data attribute is written at all.
      if (!source.Any<KeyValuePair<string, object>>())
        return;
      // Keys here must match what the client-side validator reads from data-ahvalidator.
      validator.SetAttribute("data-ahvalidator", TalroVel.Util.JavaScript.ToJson(source));
    }

    /// <summary>
    /// Checks run in order and the first failure wins: required, max length, type, pattern, then
    /// the custom server check.
    /// </summary>
    public static ValidationResults DoValidate(this ISimpleValidatorEx validator)
    {
      string str1 = validator.FieldName ?? "Field";
      string value = validator.Value;
      // A required field that is empty fails before any other rule runs.
      if (validator.Required && string.IsNullOrEmpty(value))
        return new ValidationResults(false, validator.Message ?? str1 + " is required.");
      if (!string.IsNullOrEmpty(value))
      {
        int? maxLength = validator.MaxLength;
        if (maxLength.GetValueOrDefault() > 0)
        {
          string str2 = value;
          maxLength = validator.MaxLength;
          int charLength = maxLength ?? int.MaxValue;
          bool isValid = str2.Length <= charLength;
          if (!isValid)
          {
            string errorMessage1;
            if (validator.Message != null)
            {
              errorMessage1 = validator.Message;
            }
            else
            {
              string str3 = str1;
              maxLength = validator.MaxLength;
              string str4 = maxLength.ToString();
              errorMessage1 = str3 + " exceeds maximum length of " + str4 + ".";
            }
            return new ValidationResults(isValid, errorMessage1);
          }
        }
        int result1 = 0;
        if (validator.Type == ValidationType.Integer && !int.TryParse(value, out result1))
          return new ValidationResults(false, validator.Message ?? str1 + " must be an integer.");
        double result2 = 0.0;
        if (validator.Type == ValidationType.Double && !double.TryParse(value, out result2))
          return new ValidationResults(false, validator.Message ?? str1 + " must be a number.");
        string pattern = validator.Pattern;
        // The pattern is grouped and anchored so it must match the whole value, not just a part of
        // it, whatever alternation it holds.
        if (!string.IsNullOrEmpty(pattern) && !Regex.IsMatch(value, "^(?:" + pattern + ")$"))
          return new ValidationResults(false, validator.Message ?? str1 + " has an invalid format.");
        // Custom validation runs only after every built-in check has passed, and its result is
        // returned as is.
        if (validator.ServerValidate != null)
          return validator.ServerValidate(value);
      }
      else if (validator.ServerValidateIfNullOrEmpty && validator.ServerValidate != null)
        return validator.ServerValidate(value);
      return new ValidationResults();
    }
  }
}
