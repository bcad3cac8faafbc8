/*
 * Exception that carries an HTTP status code along with its message. Every constructor that takes
 * no code uses 500 (Internal Server Error), through the property initializer or by chaining to the
 * overloads that take a code.
 */
using System;
using System.Net;

namespace Privobex.Web;

public class HttpException : Exception
{
    public int HttpCode { get; } = (int)HttpStatusCode.InternalServerError;

    public HttpException()
    {
    }
    public HttpException(string message) : this((int)HttpStatusCode.InternalServerError, message)
    {
    }
    public HttpException(int httpCode, string message) : base(message)
    {
        this.HttpCode = httpCode;
    }
    public HttpException(string message, Exception innerException) : this((int)HttpStatusCode.InternalServerError, message, innerException)
    {
    }
    public HttpException(int httpCode, string message, Exception innerException) : base(message, innerException)
    {
        this.HttpCode = httpCode;
    }
}
