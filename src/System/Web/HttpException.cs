/*
 * Exception that carries an HTTP status code, which is 500 unless a constructor supplies a
 * different one.
 */
using System.Runtime.Serialization;

namespace System.Web
{
    public class HttpException : Exception
    {
        public int HttpCode { get; } = 500;

        public HttpException()
        {
        }

        public HttpException(string message)
            : base(message)
        {
        }

        public HttpException(int httpCode, string message)
            : base(message)
        {
            this.HttpCode = httpCode;
        }

        public HttpException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public HttpException(int httpCode, string message, Exception innerException)
            : base(message, innerException)
        {
            this.HttpCode = httpCode;
        }

        /// <summary>
        /// Reads the code from the "_httpCode" entry. If the serialized data lacks that entry,
        /// GetInt32 throws.
        /// </summary>
        public HttpException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.HttpCode = info.GetInt32("_httpCode");
        }

        public int GetHttpCode()
        {
            return this.HttpCode;
        }
    }
}
