/*
 * Static shortcuts that each build an ElementAttribute pairing one fixed lowercase HTML attribute
 * name with the given value, which is passed on as an object without conversion.
 */
using System;
using System.ComponentModel;

namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>
    /// Callers get an obsolete warning, and editors leave the class out of completion lists.
    /// </summary>
    [Obsolete]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class Attr
    {
        /// <summary>
        /// For example, Href("/a") yields the pair href and "/a".
        /// </summary>
        public static ElementAttribute Href( Object value ) { return new ElementAttribute("href", value); }
        public static ElementAttribute Src(Object value) { return new ElementAttribute("src", value); }
        public static ElementAttribute Class(Object value) { return new ElementAttribute("class", value); }
        public static ElementAttribute Style( Object value ) { return new ElementAttribute("style", value); }
        public static ElementAttribute Onclick( Object value ) { return new ElementAttribute("onclick", value); }
        public static ElementAttribute Alt(Object value) { return new ElementAttribute("alt", value); }
        public static ElementAttribute Title(Object value) { return new ElementAttribute("title", value); }
        public static ElementAttribute Id(Object value) { return new ElementAttribute("id", value); }
        public static ElementAttribute Target(Object value) { return new ElementAttribute("target", value); }
    }
}
