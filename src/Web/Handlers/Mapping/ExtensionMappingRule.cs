/*
 * Mapping rule that accepts requests whose URL ends in one of the given file extensions, compared
 * case-insensitively.
 */
using System;
using System.Collections.Generic;

namespace Privobex.Web.Handlers.Mapping
{
    public sealed class ExtensionMappingRule : IHandlerMappingRule
    {
        /// <summary>
        /// Used as a set; only the keys matter.
        /// </summary>
        private Dictionary<string, bool> extensions = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public ExtensionMappingRule(params string[] extensions)
        {
            if (extensions == null)
                throw new ArgumentNullException(nameof(extensions));
            if (extensions.Length == 0)
                throw new ArgumentException("At least one extension must be specified.");

            foreach (var e in extensions)
            {
                // Leading dots are dropped, so ".PNG", "png" and "..png" register the same key,
                // and duplicates collapse into one.
                this.extensions[e.TrimStart('.')] = false;
            }
        }

        bool IHandlerMappingRule.CanGetHandler(GetHandlerParams args)
        {
            var lastIndexOf = args.Url.LastIndexOf('.');
            // No dot, or a dot as the last character, means there is no extension, so "/a." and
            // "/a" are rejected.
            if (lastIndexOf < 0 || lastIndexOf >= args.Url.Length - 1)
                return false;

            // Everything after the last dot counts: "/a/b.Png" yields "Png", which matches "png".
            var extension = args.Url.Substring(lastIndexOf + 1);
            return this.extensions.ContainsKey(extension);
        }
    }
}
