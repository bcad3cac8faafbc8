using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Privobex.Data
{
    /// <summary>
    /// Represents a generic data domain.
    /// </summary>
    /// <typeparam name="TDomain">The type of the T domain.</typeparam>
    public abstract class DataDomain<TDomain> where TDomain : DataDomain<TDomain>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataDomain{TDomain}"/> class.
        /// </summary>
        protected DataDomain()
        {
        }

        /// <summary>
        /// Throws an ArgumentNullException if the specified code is null, or an ArgumentOutOfRange exception
        /// if the specified code is not valid.
        /// </summary>
        /// <param name="code">The code to validate.</param>
        public static void Validate(string code)
        {
            // Returns nothing useful; it relies on GetName throwing for null, empty or unknown
            // codes.
            DataDomain<TDomain>.GetName(code);
        }
        /// <summary>
        /// Gets the display name for a given domain value.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns>The display name for the value.</returns>
        /// <exception cref="ArgumentNullException">Code is null or empty.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Code is not valid.</exception>
        public static string GetName(string code)
        {
            if (string.IsNullOrEmpty(code))
                throw new ArgumentNullException("code");

            // Matches the code exactly and case-sensitively; if two fields share a code, the first
            // field returned wins.
            var value = DataDomain<TDomain>.GetValuesInternal()
                .Where(v => v.Key == code)
                .Select(v => v.Value)
                .FirstOrDefault();

            // A null value here means no field matched, because display names always come from a
            // description or from the field name.
            if (value == null)
                throw new ArgumentOutOfRangeException("code");

            return value;
        }
        /// <summary>
        /// Gets all domain values.
        /// </summary>
        /// <returns>The domain values.</returns>
        public static IEnumerable<string> GetValues()
        {
            return DataDomain<TDomain>.GetValuesInternal().Select(v => v.Key);
        }
        /// <summary>
        /// Converts the value of the domain's values into an array of strings.
        /// </summary>
        /// <returns>An array of strings equivalent to the values represented by instances of type T.</returns>
        public static string[] ToArray()
        {
            return DataDomain<TDomain>.GetValues().ToArray();
        }

        /// <summary>
        /// Parses the name of the domain and returns the string value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>System.String.</returns>
        /// <exception cref="ArgumentNullException">If the specified name is null or empty.</exception>
        /// <exception cref="ArgumentException">If the specified name is not a valid domain name.</exception>
        public static string ParseName(string name)
        {
            Exception ex;
            // When the lookup fails, TryParseName always sets ex, so the throw expression never
            // throws null.
            return TryParseName(name, out ex) ?? throw ex;
        }
        /// <summary>
        /// Converts a string containing the name of a domain string value to its string equivalent.
        /// </summary>
        /// <param name="name">The input string.</param>
        /// <returns>A string equivalent of the name, or null if the name did not match the name of
        /// any of the members in the specified enumeration.</returns>
        public static string TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException("name");
                return null;
            }

            // Names are compared ignoring case, unlike codes in GetName. For example, "active
            // user" matches a field named ActiveUser.
            var value = DataDomain<TDomain>.GetValuesInternal()
                .Where(v => string.Equals(v.Value, name, StringComparison.OrdinalIgnoreCase))
                .Select(v => v.Key)
                .FirstOrDefault();

            if (value == null)
            {
                error = new ArgumentException(string.Format("Domain name {0} is not valid.", name));
                return null;
            }

            error = null;
            return value;
        }

        private static IEnumerable<KeyValuePair<string, string>> GetValuesInternal()
        {
            // Finds each point just before a capital letter that follows a character that is not a
            // capital. For example, OrderStatusCode becomes "Order Status Code", while a run of
            // capitals such as ID is not split.
            var nameRegex = new Regex("(?<=[^A-Z])(?=[A-Z])", RegexOptions.ExplicitCapture);

            // Reflection runs again on every call, with nothing cached. Only public static string
            // constants and readonly fields count as domain values.
            return typeof(TDomain).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(string) && (f.IsInitOnly || f.IsLiteral))
                .Select(f => new KeyValuePair<string, string>(
                    (string)f.GetValue(null),
                    f.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>() != null
                        ? f.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>().Description
                        : nameRegex.Replace(f.Name, " ")
                ));
        }
    }
}
