using System;
using System.Runtime.Serialization;
using System.Web;

namespace Privobex.Web.DP
{
    /// <summary>
    /// Represents an error that occurs while processing an AJAX request.
    /// </summary>
    [Serializable]
    public class DpException : HttpException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DpException"/> class.
        /// </summary>
        /// <param name="innerException">Exception that is the cause of the current exception</param>
        public DpException(Exception innerException) : base(innerException.Message, innerException) { }
    }
}
