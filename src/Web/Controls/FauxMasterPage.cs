/*
 * Splits a template into literal text and `$[Name]` placeholders once, at load time, and fills
 * each placeholder at render time from a public property of the replacement objects passed to
 * Render. Each property is read through a compiled delegate, which is cached per runtime type in a
 * frozen dictionary that is replaced as a whole under a lock. How a value is written depends on
 * the property's declared type: an ISimpleControl renders itself, an Action<SlimHtmlTextWriter> is
 * called with the writer, and anything else is HTML-encoded through ToString. When several
 * replacement objects have the same property, the later object wins.
 */
using System.Collections.Frozen;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Privobex.Web.Controls;

public sealed partial class FauxMasterPage
{
    /// <summary>
    /// Fragments in template order, alternating literal runs and placeholders; the array is fixed
    /// once the constructor has run.
    /// </summary>
    private readonly PageFragment[] pageFragments;

    private FauxMasterPage(PageFragment[] pageFragments)
    {
        this.pageFragments = pageFragments;
    }

    public static FauxMasterPage Parse(string text)
    {
        ArgumentNullException.ThrowIfNull(text, nameof(text));
        using var reader = new StringReader(text);
        return FauxMasterPage.Load(reader);
    }
    public static FauxMasterPage Load(TextReader reader)
    {
        ArgumentNullException.ThrowIfNull(reader, nameof(reader));
        return new FauxMasterPage(LoadPage(reader));
    }
    public static FauxMasterPage Load(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));
        return new FauxMasterPage(LoadPage(new StreamReader(stream)));
    }
    public static FauxMasterPage Load(string fileName)
    {
        ArgumentException.ThrowIfNullOrEmpty(fileName, nameof(fileName));
        using var reader = File.OpenText(fileName);
        return new FauxMasterPage(LoadPage(reader));
    }
    public static FauxMasterPage LoadResource(Assembly assembly, string resourceName)
    {
        ArgumentNullException.ThrowIfNull(assembly, nameof(assembly));
        ArgumentException.ThrowIfNullOrEmpty(resourceName, nameof(resourceName));
        // Matches on a "." + name suffix without regard to case, so "Page.html" finds
        // "Some.Assembly.Page.html"; if several resource names share the suffix, the first one
        // returned wins.
        var manifestName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + resourceName, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("Resource " + resourceName + " not found.");
        using var stream = assembly.GetManifestResourceStream(manifestName) ?? throw new ArgumentException("Resource " + resourceName + " not found.");
        return FauxMasterPage.Load(stream);
    }

    /// <summary>
    /// Wraps a single replacement object in an array, so it follows the same lookup path as several
    /// objects.
    /// </summary>
    public void Render(SlimHtmlTextWriter writer, object replacements) => this.Render(writer, [replacements]);
    public void Render(SlimHtmlTextWriter writer, params object[] replacements)
    {
        ArgumentNullException.ThrowIfNull(writer, nameof(writer));
        ArgumentNullException.ThrowIfNull(replacements, nameof(replacements));

        foreach (var frag in this.pageFragments)
            frag.WriteHtml(writer, replacements);
    }



    /// <summary>
    /// Walks the regex matches left to right. For "a$[X]b", the match sits at index 1 with length
    /// 4, giving literal "a", placeholder text[3..4] = "X" and, after curIndex moves to 5, the
    /// trailing literal "b".
    /// </summary>
    private static PageFragment[] LoadPage(TextReader reader)
    {
        var frags = new List<PageFragment>();
        int curIndex = 0;
        var text = reader.ReadToEnd();

        foreach (var found in VariableReplaceRegex().EnumerateMatches(text))
        {
            // Leaves out empty literals, which occur when the text starts with a placeholder or
            // two placeholders are adjacent.
            if (curIndex < found.Index)
                frags.Add(new LiteralPageFragment(text[curIndex..found.Index]));

            // Strips the leading "$[" and the trailing "]" so that only the property name is kept.
            frags.Add(new DynamicPageFragment(text[(found.Index + 2)..(found.Index + found.Length - 1)]));
            curIndex = found.Index + found.Length;
        }

        if (curIndex < text.Length)
            frags.Add(new LiteralPageFragment(text[curIndex..]));

        return [.. frags];
    }

    /// <summary>
    /// Compiles (object target, writer) =&gt; Method(((DeclaringType)target).Property, writer) once
    /// per property. The writer is chosen by the declared property type, so an object-typed
    /// property that holds a control is still encoded through ToString.
    /// </summary>
    private static Action<object, SlimHtmlTextWriter> GetPropertyWriter(PropertyInfo property)
    {
        var targetType = property.DeclaringType!;
        var valueType = property.PropertyType;
        MethodInfo method;
        if (typeof(ISimpleControl).IsAssignableFrom(valueType))
            method = typeof(FauxMasterPage).GetMethod(nameof(RenderSimpleControl), BindingFlags.Static | BindingFlags.NonPublic)!;
        else if (valueType == typeof(Action<SlimHtmlTextWriter>))
            method = typeof(FauxMasterPage).GetMethod(nameof(RenderDirectWriter), BindingFlags.Static | BindingFlags.NonPublic)!;
        else
            method = typeof(FauxMasterPage).GetMethod(nameof(RenderEncoded), BindingFlags.Static | BindingFlags.NonPublic)!.MakeGenericMethod(valueType);

        var targetParam = Expression.Parameter(typeof(object));
        var writerParam = Expression.Parameter(typeof(SlimHtmlTextWriter));
        var expr = Expression.Lambda(Expression.Call(method, Expression.Property(Expression.Convert(targetParam, targetType), property), writerParam), targetParam, writerParam);
        return (Action<object, SlimHtmlTextWriter>)expr.Compile();
    }

    /// <summary>
    /// A null control or action writes nothing.
    /// </summary>
    private static void RenderSimpleControl(ISimpleControl control, SlimHtmlTextWriter writer)
    {
        control?.WriteHtml(writer);
    }
    private static void RenderDirectWriter(Action<SlimHtmlTextWriter> method, SlimHtmlTextWriter writer)
    {
        method?.Invoke(writer);
    }
    private static void RenderEncoded<T>(T value, SlimHtmlTextWriter writer)
    {
        writer.WriteEncodedText(value?.ToString());
    }

    /// <summary>
    /// Reads the shared map without locking. On a miss, the accessors are built outside the lock.
    /// Then, under the lock, the current map is copied with the new type added and published as a
    /// fresh frozen map. Two threads that miss on the same type both build it, and the indexer
    /// assignment lets the second simply overwrite the first.
    /// </summary>
    private static FrozenDictionary<string, Action<object, SlimHtmlTextWriter>> GetPropertyAccessors(Type objectType)
    {
        if (!lookup.TryGetValue(objectType, out var accessors))
        {
            // Only readable instance properties without index parameters can be replacements.
            var properties = objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
            // The indexer assignment means that two public properties with the same name, such as
            // one hidden with new, do not throw; the later one in enumeration order wins.
            var lookupSoFar = new Dictionary<string, Action<object, SlimHtmlTextWriter>>(properties.Length);
            foreach (var prop in properties)
                lookupSoFar[prop.Name] = GetPropertyWriter(prop);

            lock (lookupStateLock)
            {
                accessors = lookupSoFar.ToFrozenDictionary();
                lookup = new Dictionary<Type, FrozenDictionary<string, Action<object, SlimHtmlTextWriter>>>(lookup) { [objectType] = accessors }.ToFrozenDictionary();
            }
        }

        return accessors;
    }

    private abstract class PageFragment
    {
        public abstract void WriteHtml(SlimHtmlTextWriter writer, object[] replacements);
    }
    private sealed class LiteralPageFragment : PageFragment
    {
        private readonly string text;

        public LiteralPageFragment(string text) => this.text = text;
        /// <summary>
        /// Literal template text is written as-is, without encoding.
        /// </summary>
        public override void WriteHtml(SlimHtmlTextWriter writer, object[] replacements) => writer.Write(this.text);
    }
    private sealed class DynamicPageFragment : PageFragment
    {
        private readonly string name;

        public DynamicPageFragment(string name) => this.name = name;

        public override void WriteHtml(SlimHtmlTextWriter writer, object[] replacements)
        {
            // Searches the objects from last to first and uses the first one whose type has the
            // property, even if that property's value is null. With Render(w, defaults, page),
            // where both objects have Title, page.Title is used. Null entries are skipped, and if
            // no object matches, the placeholder writes nothing.
            foreach (var replacement in replacements.AsEnumerable().Reverse())
            {
                if (replacement == null)
                    continue;

                var accessor = FauxMasterPage.GetPropertyAccessors(replacement.GetType()).GetValueOrDefault(this.name);
                if (accessor != null)
                {
                    accessor(replacement, writer);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// A placeholder is "$[" followed by one or more characters that are neither "]" nor
    /// whitespace, then "]". "$[]" and "$[ Title]" therefore stay as literal text.
    /// </summary>
    [GeneratedRegex(@"\$\[[^\]\s]+\]", RegexOptions.ExplicitCapture)]
    private static partial Regex VariableReplaceRegex();

    /// <summary>
    /// Never changed in place, only replaced, so a reader always sees a complete map.
    /// </summary>
    private static FrozenDictionary<Type, FrozenDictionary<string, Action<object, SlimHtmlTextWriter>>> lookup = FrozenDictionary<Type, FrozenDictionary<string, Action<object, SlimHtmlTextWriter>>>.Empty;
    /// <summary>
    /// Serializes only the writers that publish a new map.
    /// </summary>
    private static readonly object lookupStateLock = new();
}
