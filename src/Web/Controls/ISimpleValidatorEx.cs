namespace Privobex.Web.Controls;

/// <summary>
/// A validator described by its settings, which <see cref="AhValidatorExtensions"/> checks on the
/// server and writes for the client.
/// </summary>
public interface ISimpleValidatorEx : ISimpleValidator
{
    string Value { get; }
    bool Disabled { get; }
    string FieldName { get; }
    bool Required { get; }
    ValidationType Type { get; }
    string Pattern { get; }
    int? MaxLength { get; }
    bool ServerValidateIfNullOrEmpty { get; }
    Func<string, Task<ValidationResults>> ServerValidateAsync { get; }
    Func<string, ValidationResults> ServerValidate { get; }
    string ValueValidationMessage { get; }
    AttributeCollection Attributes { get; }
}
