
/*
 * Read-only description of a validation rule for one named field. A null MaxLength means no length
 * limit is given.
 */
namespace Privobex.Web.Controls
{
    [Undisclosed]
    public interface ISimpleValidationExpression
    {
        string FieldName { get; }
        bool Required { get; }
        ValidationType Type { get; }
        string Pattern { get; }
        int? MaxLength { get; }

        string Message { get; }
    }
}
