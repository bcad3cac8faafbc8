#nullable enable

namespace Privobex.Web;

/// <summary>
/// Returned from an <see cref="IValidatable"/> or control primitive to specify the validity
/// of the object or user-supplied value, and an error message to display if <see cref="IsValid"/> is <see langword="false"/>
/// </summary>
public readonly struct ValidationResults
{
    /// <summary>
    /// Stored inverted so that default(ValidationResults) counts as valid.
    /// </summary>
    private readonly bool invalid;

    public ValidationResults(bool isValid) : this(isValid, null)
    {
    }
    public ValidationResults(bool isValid, string? message)
    {
        this.invalid = !isValid;
        this.Message = message;
    }

    public bool IsValid => !this.invalid;
    public string? Message { get; }

    /// <summary>
    /// Negation yields a bool, which the implicit conversion turns back into a ValidationResults
    /// with no message.
    /// </summary>
    public static ValidationResults operator !(ValidationResults value) => !value.IsValid;
    public static bool operator true(ValidationResults value) => value.IsValid;
    public static bool operator false(ValidationResults value) => !value.IsValid;

    public static implicit operator ValidationResults(bool value) => new(value);
    public static implicit operator bool(ValidationResults value) => value.IsValid;
}
