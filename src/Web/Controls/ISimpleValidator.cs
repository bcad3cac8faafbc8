/*
 * Declares one asynchronous check that yields a validity flag and optional message.
 */
namespace Privobex.Web.Controls
{
    public interface ISimpleValidator
    {
        Task<ValidationResults> ValidateAsync();
    }
}
