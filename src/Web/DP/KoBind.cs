/*
 * Factory methods for Knockout data-bind entries, one per binding name. Each returns a
 * KoBindAttribute carrying the binding name and a value. When the attribute is applied, a string
 * value is used as expression text as it stands. Any other value is formatted by
 * KoBindingExpression.Format. The options overloads return several entries together and encode
 * their text arguments as quoted string literals. Method names match the binding names exactly, so
 * reserved words are written with @.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Privobex.Web.Controls;

namespace Privobex.Web.DP
{
    /// <summary>
    /// Contains helpful static methods for creating <see cref="KoBindAttribute"/>s.
    /// </summary>
    /// <remarks>
    /// For more information regarding Knockout.js, see their guide:
    /// http://knockoutjs.com/documentation/introduction.html
    /// </remarks>
    public static class KoBind
    {
        /// <summary>
        /// Example: visible("isOpen") adds "visible: isOpen", and visible(true) adds "visible:
        /// true".
        /// </summary>
        public static KoBindAttribute visible(object value)
        {
            return new KoBindAttribute("visible", value);
        }

        public static KoBindAttribute text(object value)
        {
            return new KoBindAttribute("text", value);
        }

        public static KoBindAttribute html(object value)
        {
            return new KoBindAttribute("html", value);
        }

        public static KoBindAttribute css(object value)
        {
            return new KoBindAttribute("css", value);
        }

        public static KoBindAttribute style(object value)
        {
            return new KoBindAttribute("style", value);
        }

        public static KoBindAttribute attr(object value)
        {
            return new KoBindAttribute("attr", value);
        }

        /// <summary>
        /// The @ prefix lets the reserved word serve as the method name, so the binding is still
        /// named "foreach".
        /// </summary>
        public static KoBindAttribute @foreach(object value)
        {
            return new KoBindAttribute("foreach", value);
        }

        public static KoBindAttribute @if(object value)
        {
            return new KoBindAttribute("if", value);
        }

        public static KoBindAttribute ifnot(object value)
        {
            return new KoBindAttribute("ifnot", value);
        }

        public static KoBindAttribute with(object value)
        {
            return new KoBindAttribute("with", value);
        }

        public static KoBindAttribute component(object value)
        {
            return new KoBindAttribute("component", value);
        }

        /// <summary>
        /// The value must name a handler on the client side, such as "save". It is not a string
        /// literal.
        /// </summary>
        public static KoBindAttribute click(object value)
        {
            return new KoBindAttribute("click", value);
        }

        public static KoBindAttribute @event(object value)
        {
            return new KoBindAttribute("event", value);
        }

        public static KoBindAttribute submit(object value)
        {
            return new KoBindAttribute("submit", value);
        }

        public static KoBindAttribute enable(object value)
        {
            return new KoBindAttribute("enable", value);
        }

        public static KoBindAttribute disable(object value)
        {
            return new KoBindAttribute("disable", value);
        }

        /// <summary>
        /// Example: value("Name") binds to the Name observable. To send a literal string instead,
        /// pass a KoBindingExpression, since a plain string is taken as an expression.
        /// </summary>
        public static KoBindAttribute value(object value)
        {
            return new KoBindAttribute("value", value);
        }

        public static KoBindAttribute textInput(object value)
        {
            return new KoBindAttribute("textInput", value);
        }
        public static KoBindAttribute hasFocus(object value)
        {
            return new KoBindAttribute("hasFocus", value);
        }

        public static KoBindAttribute checkedValue(object value)
        {
            return new KoBindAttribute("checkedValue", value);
        }

        public static KoBindAttribute @checked(object value)
        {
            return new KoBindAttribute("checked", value);
        }

        public static KoBindAttribute options(object value)
        {
            return new KoBindAttribute("options", value);
        }

        public static KoBindAttribute selectedOptions(object value)
        {
            return new KoBindAttribute("selectedOptions", value);
        }

        public static KoBindAttribute uniqueName(object value)
        {
            return new KoBindAttribute("uniqueName", value);
        }

        public static KoBindAttribute template(object value)
        {
            return new KoBindAttribute("template", value);
        }

        /// <summary>
        /// Adds a binding named "DP", a name supplied by the DP client runtime rather than by
        /// Knockout itself.
        /// </summary>
        public static KoBindAttribute DP(object value)
        {
            return new KoBindAttribute("DP", value);
        }

        /// <summary>
        /// Adds a binding named "dpvalue", likewise supplied by the DP client runtime.
        /// </summary>
        public static KoBindAttribute dpvalue(object value)
        {
            return new KoBindAttribute("dpvalue", value);
        }

        public static KoBindAttribute optionsCaption(object value)
        {
            return new KoBindAttribute("optionsCaption", value);
        }

        public static KoBindAttribute optionsText(object value)
        {
            return new KoBindAttribute("optionsText", value);
        }

        public static KoBindAttribute optionsValue(object value)
        {
            return new KoBindAttribute("optionsValue", value);
        }

        /// <summary>
        /// The caption is always added and encoded as a literal, so a null caption becomes "".
        /// </summary>
        public static IEnumerable<KoBindAttribute> options(object value, string optionsCaptionToEncode)
        {
            return new[]
            {
                new KoBindAttribute("options", value),
                new KoBindAttribute("optionsCaption", HttpUtility.JavaScriptStringEncode(optionsCaptionToEncode, true))
            };
        }

        /// <summary>
        /// The text and value arguments name properties of each option and are sent as quoted
        /// strings. Example: ("items", "Label", "Id") gives optionsText: "Label" and optionsValue:
        /// "Id".
        /// </summary>
        public static IEnumerable<KoBindAttribute> options(object value, string optionsTextToEncode, string optionsValueToEncode, string optionsCaptionToEncode = null)
        {
            var list = new List<KoBindAttribute>
            {
                new KoBindAttribute("options", value),
                new KoBindAttribute("optionsText", HttpUtility.JavaScriptStringEncode(optionsTextToEncode, true)),
                new KoBindAttribute("optionsValue", HttpUtility.JavaScriptStringEncode(optionsValueToEncode, true))
            };

            // Unlike the two-argument overload, a null or empty caption leaves out the
            // optionsCaption entry.
            if (!String.IsNullOrEmpty(optionsCaptionToEncode))
                list.Add(new KoBindAttribute("optionsCaption", HttpUtility.JavaScriptStringEncode(optionsCaptionToEncode, true)));

            return list;
        }
    }
}
