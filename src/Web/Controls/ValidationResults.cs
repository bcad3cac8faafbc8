/*
 * Carries a validity flag and optional message, converting to and from bool so a result can be
 * tested directly in conditions.
 */
using System.Security.Permissions;
using System.Data.SqlClient;
using System.Security;
using System.Security.Cryptography;
using System.Web;
using System.Web.Configuration;
using System.Xml.Serialization;
using Privobex;

namespace Privobex.Web.Controls
{
    public struct ValidationResults
    {
        /// <summary>
        /// Stores the negation so that a default, zero-initialized struct reads as valid with a
        /// null message.
        /// </summary>
        private bool invalid;

        public ValidationResults(bool isValid)
            : this(isValid, null)
        {
        }
        public ValidationResults(bool isValid, string message)
        {
            this.invalid = !isValid;
            this.Message = message;
        }

        public bool IsValid
        {
            get { return !this.invalid; }
            set { this.invalid = !value; }
        }
        public string Message { get; private set; }

        /// <summary>
        /// The bool result converts back implicitly, so the negated value drops any message.
        /// </summary>
        public static ValidationResults operator !(ValidationResults value)
        {
            return !value.IsValid;
        }
        public static bool operator true(ValidationResults value)
        {
            return value.IsValid;
        }
        public static bool operator false(ValidationResults value)
        {
            return !value.IsValid;
        }
        /// <summary>
        /// Lets code expecting this type take a bare bool, leaving Message null.
        /// </summary>
        public static implicit operator ValidationResults(bool value)
        {
            return new ValidationResults(value);
        }
        public static implicit operator bool(ValidationResults value)
        {
            return value.IsValid;
        }
    }
}
