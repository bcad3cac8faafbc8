using System.Text.RegularExpressions;

namespace Privobex.Web.HttpArgs;

/// <summary>
/// Passes an argument in the query string.
/// </summary>
public class QueryStringArgumentAttribute : HttpArgumentAttribute
{
    /// <summary>
    /// Fires when the <see cref="Encode"/> method needs to convert an object to a string, by default ToString is called but this can be 
    /// overridden by sub-classes.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <returns>String.</returns>
    protected virtual string? ConvertToString(object? value) => (value ?? string.Empty).ToString();

    /// <summary>
    /// Fires when the <see cref="Decode"/> method is called to convert the string to an arbitrary object type.
    /// </summary>
    /// <param name="targetType">Target type.</param>
    /// <param name="value">Value.</param>
    /// <returns>Object.</returns>
    protected virtual object? ConvertFromString(Type targetType, string? value) => ChangeTypeOrParseEnum(value, Nullable.GetUnderlyingType(targetType) ?? targetType);

    /// <summary>
    /// Decodes the argument from the request URI.
    /// </summary>
    /// <param name="argumentName">Argument name.</param>
    /// <param name="targetType">Target type.</param>
    /// <param name="context">HTTP context of the current request.</param>
    /// <returns>Decoded argument value.</returns>
    protected internal sealed override object? Decode(string argumentName, Type targetType, AhHttpContext context)
    {
        if (char.IsUpper(argumentName, 0))
        {
            char lower = char.ToLowerInvariant(argumentName[0]);
            argumentName = lower + argumentName.Substring(1);
        }
        string? value = context.Request.QueryString[argumentName];

        if (string.IsNullOrEmpty(value))
        {
            if (this.IsOptional)
                return null;

            throw new HttpArgumentMissingException(argumentName);
        }
        else
        {
            return this.ConvertFromStringInternal(targetType, value);
        }
    }

    /// <summary>
    /// An argument must have a value assigned</summary>
    /// <param name="argumentName">Argument name.</param>
    /// <param name="value">Value.</param>
    /// <param name="targetUrl">Target URL.</param>
    protected internal sealed override void Encode(string argumentName, object? value, PageFreeUrlBuilder targetUrl)
    {
        string? str = this.ConvertToStringInternal(value);

        if (string.IsNullOrEmpty(str))
        {
            if (this.IsOptional)
                return;

            throw new HttpArgumentMissingException(argumentName);
        }

        if (char.IsUpper(argumentName, 0))
        {
            char lower = char.ToLowerInvariant(argumentName[0]);
            argumentName = lower + argumentName.Substring(1);
        }

        targetUrl.QueryArguments.Add(argumentName, str);
    }

    private string? ConvertToStringInternal(object? value)
    {
        if (value is Array arr)
        {
            var values = new List<string>(arr.Length);

            foreach (var obj in arr)
            {
                values.Add(this.ConvertToStringInternal(obj)!.Replace(",", ",,"));
            }

            return string.Join(",", values.ToArray());
        }

        return this.ConvertToString(value);
    }
    private object? ConvertFromStringInternal(Type targetType, string? value)
    {
        if (targetType.IsArray)
        {
            if (targetType.GetArrayRank() != 1)
                throw new ArgumentException("Only one-dimensional arrays are supported.");

            var stringValues = Split(value);
            var elementType = targetType.GetElementType()!;
            var values = Array.CreateInstance(targetType.GetElementType()!, stringValues.Count);
            for (int i = 0; i < stringValues.Count; i++)
            {
                values.SetValue(this.ConvertFromStringInternal(elementType, stringValues[i]), i);
            }

            return values;
        }

        return this.ConvertFromString(targetType, value);
    }

    private static List<string> Split(string? value)
    {
        var result = new List<string>();
        int startIndex = 0;

        var matches = Regex.Matches(value!, ",+");
        foreach (Match m in matches)
        {
            if (m.Length % 2 != 0)
            {
                result.Add(value!.Substring(startIndex, m.Index + m.Length - 1 - startIndex).Replace(",,", ","));
                startIndex = m.Index + m.Length;
            }
        }

        if (startIndex < value!.Length)
            result.Add(value.Substring(startIndex).Replace(",,", ","));

        return result!;
    }

    private static object? ChangeTypeOrParseEnum(object? value, Type conversionType)
    {
        if (value == null)
            return null;

        return conversionType.IsEnum ? Enum.Parse(conversionType, value.ToString()!) : Convert.ChangeType(value, conversionType);
    }
}
