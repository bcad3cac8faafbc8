/*
 * Reports an absent HTTP argument, building the message from the name, which HttpArgumentException
 * stores as ParamName.
 */
#nullable enable

namespace Privobex.Web.HttpArgs;

public class HttpArgumentMissingException : HttpArgumentException
{
    protected HttpArgumentMissingException()
    {
    }

    public HttpArgumentMissingException(string argumentName)
        : base(argumentName, "The parameter \"" + argumentName + "\" is missing.")
    {
    }
}
