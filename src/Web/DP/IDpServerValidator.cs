/*
 * Checks one named property value, with the whole data object available, and returns
 * ValidationResults.
 */
namespace Privobex.Web.DP
{
    public interface IDpServerValidator
    {
        ValidationResults Validate(string propertyName, object propertyValue, object data);
    }
}
