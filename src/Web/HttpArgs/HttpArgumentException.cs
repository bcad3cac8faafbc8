/*
 * Signals a bad HTTP argument, passing its name to ArgumentException as ParamName.
 */
using System;

#nullable enable

namespace Privobex.Web.HttpArgs;

public class HttpArgumentException: ArgumentException
{
    protected HttpArgumentException()
    {
    }

    public HttpArgumentException(string argumentName, string message)
        :base(message, argumentName)
    {
    } 
}
