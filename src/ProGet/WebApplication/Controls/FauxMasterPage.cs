/*
 * Turns a template text into HTML by splitting it once, at load time, into literal runs and
 * $[Name] placeholders, then writing those pieces in order on each Render call. Every Load
 * overload and LoadResource read the whole text and pass it to LoadPage, which builds the fragment
 * array the instance keeps. At render time each placeholder looks up a public property of the same
 * name on the replacements object by reflection. The property's value is written as a control's
 * own HTML, as encoded text, or not at all, and an unknown name is echoed back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.Web;
using Privobex.Web.Controls;

using IOFile = System.IO.File;
using IOStream = System.IO.Stream;
using IOStreamReader = System.IO.StreamReader;
using IOTextReader = System.IO.TextReader;

namespace Privobex.ProGet.WebApplication.Controls
{
    /// <summary>
    /// Provides a very simple master page implementation using strings in place of controls, no code, etc.
    /// This class is thread-safe.
    /// </summary>
    public sealed class FauxMasterPage
    {
        PageFragment[] pageFragments;

        private FauxMasterPage(PageFragment[] pageFragments)
        {
            this.pageFragments = pageFragments;
        }

        public static FauxMasterPage Load(IOTextReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            return new FauxMasterPage(LoadPage(reader));
        }

        public static FauxMasterPage Load(IOStream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            return new FauxMasterPage(LoadPage(new IOStreamReader(stream)));
        }

        public static FauxMasterPage Load(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            using (IOStreamReader reader = IOFile.OpenText(fileName))
                return new FauxMasterPage(LoadPage(reader));
        }

        public static FauxMasterPage LoadResource(Assembly assembly, string resourceName)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");
            if (String.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException("resourceName");

            // Matches on a dot plus the given name, ignoring case, so "Master.html" finds a
            // resource named like "Some.Namespace.Master.html"; if several names end that way, the
            // first one listed wins.
            string fullName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + resourceName, StringComparison.OrdinalIgnoreCase));
            if (fullName == null)
                throw new ArgumentException(String.Format("Resource {0} not found.", resourceName));

            // The stream is disposed only after Load has read it to the end, because LoadPage
            // reads everything before this block exits.
            using (IOStream stream = assembly.GetManifestResourceStream(fullName))
            {
                return Load(stream);
            }
        }

        public void Render(SlimHtmlTextWriter writer, object replacements)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (replacements == null)
                throw new ArgumentNullException("replacements");

            foreach (PageFragment fragment in pageFragments)
                fragment.Render(writer, replacements);
        }

        private static PageFragment[] LoadPage(IOTextReader reader)
        {
            List<PageFragment> fragments = new List<PageFragment>();
            int position = 0;
            string page = reader.ReadToEnd();

            // Traced on "a$[X]b": the match sits at index 1 with length 4, giving literal "a",
            // dynamic "X" and position 5; the tail check then adds literal "b".
            foreach (Match match in ReplaceRegex.Matches(page))
            {
                // Adjacent placeholders, or one at the very start, leave no gap here, so no empty
                // literal is added.
                if (position < match.Index)
                    fragments.Add(new LiteralPageFragment(page.Substring(position, match.Index - position)));

                fragments.Add(new DynamicPageFragment(match.Groups[1].Value));

                position = match.Index + match.Length;
            }

            // Text after the last match, or the whole page when nothing matched, becomes the final
            // literal; an empty page yields no fragments.
            if (position < page.Length)
                fragments.Add(new LiteralPageFragment(page.Substring(position)));

            return fragments.ToArray();
        }

        /// <summary>
        /// The name is one or more characters other than ']' or whitespace, so "$[]" or "$[A B]"
        /// stay literal text; group 1 is named explicitly so it survives ExplicitCapture.
        /// </summary>
        private static readonly Regex ReplaceRegex = new Regex(@"\$\[(?<1>[^\]\s]+)\]", RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        private abstract class PageFragment
        {
            public abstract void Render(SlimHtmlTextWriter writer, object context);
        }

        private sealed class LiteralPageFragment : PageFragment
        {
            string text;

            public LiteralPageFragment(string text)
            {
                this.text = text;
            }

            public override void Render(SlimHtmlTextWriter writer, object context)
            {
                writer.Write(text);
            }
        }

        private sealed class DynamicPageFragment : PageFragment
        {
            string name;

            public DynamicPageFragment(string name)
            {
                this.name = name;
            }

            public override void Render(SlimHtmlTextWriter writer, object context)
            {
                // The lookup is case-sensitive and sees only public properties of the runtime
                // type.
                PropertyInfo property = context.GetType().GetProperty(name);

                if (property == null)
                {
                    // Missing properties leave the placeholder visible in the output rather than
                    // dropping it silently.
                    writer.Write("$[{0}]", name);
                    return;
                }

                object value = property.GetValue(context, null);
                // A property that returns null renders as nothing, unlike a missing property.
                if (value == null)
                    return;

                ISimpleControl control = value as ISimpleControl;
                if (control != null)
                {
                    control.WriteHtml(writer);
                    return;
                }

                // Any other value is written as its string form with HTML encoding applied.
                writer.Write(HttpUtility.HtmlEncode(value));
            }
        }
    }
}
