/*
 * Maps request URLs to page types found through canonical, alternate and regex URL attributes on
 * an assembly's concrete types. The constructor scans the assembly once and may validate the
 * attributes. It then builds a case-insensitive frozen dictionary of exact URLs and an ordered
 * array of compiled regexes. GetHttpHandler tries the exact lookup first and then the first
 * matching regex. It calls the matched entry's factory, which either constructs the page type or
 * builds a redirect to the canonical URL. An unmatched URL yields null.
 */
#nullable disable
using System.Collections.Frozen;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using Privobex.Web.Handlers;

namespace Privobex.Web.PageFree;

/// <summary>
/// Provides a standard default handler for page-free (retro) ASP.NET sites.
/// </summary>
[Obsolete("Use GeneratedPageFreeHandlerAttribute instead.")]
public sealed class PageFreeHandler : Handler
{
    private readonly FrozenDictionary<string, HandlerInfo> standardHandlers;
    private readonly RegexHandlerInfo[] regexHandlers;

    /// <summary>
    /// Initializes a new <see cref="PageFreeHandler"/>.
    /// </summary>
    /// <param name="assembly">The assembly where the pages are defined. Must not be null.</param>
    /// <exception cref="InvalidOperationException">The attributes did not pass validation.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="assembly"/> is null.</exception>
    public PageFreeHandler(Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(assembly);

        // The lazy iterator is put into a list because the code below enumerates it several times,
        // and each pass would otherwise reflect over every type again.
        var pages = FindAllPageFreePages(assembly).ToList();

        // Validation runs only when the assembly is marked as having JIT optimization disabled.
        // Otherwise duplicate URLs are not reported and simply overwrite one another in the
        // dictionary below.
        if (assembly.GetCustomAttributes<DebuggableAttribute>().Any(a => a.IsJITOptimizerDisabled))
        {
            ValidateAttributes(pages);
        }

        var standardAttributes = pages.Where(p => p.CanonicalUrlAttribute != null).ToList();
        var alternateAttributes = pages.SelectMany(p => p.AlternateUrlAttributes, (p, a) => new { Page = p, Attr = a }).ToList();

        var standardHandlers = new Dictionary<string, HandlerInfo>(standardAttributes.Count + alternateAttributes.Count, StringComparer.OrdinalIgnoreCase);

        // Alternate URLs are added before canonical ones, so an alternate URL that equals some
        // canonical URL is overwritten by the canonical entry. An alternate on a page with no
        // canonical URL gets an empty redirect target.
        foreach (var attr in alternateAttributes)
        {
            standardHandlers[attr.Attr.AlternateUrl] = new AlternateUrlInfo(
                attr.Page.PageType,
                attr.Attr.RedirectType,
                attr.Page.CanonicalUrlAttribute != null ? attr.Page.CanonicalUrlAttribute.CanonicalUrl : string.Empty,
                attr.Attr.CopyQueryString
            );
        }

        foreach (var attr in standardAttributes)
        {
            standardHandlers[attr.CanonicalUrlAttribute.CanonicalUrl] = new CanonicalUrlInfo(attr.PageType);
        }

        // The frozen copy is slower to build once but faster to read on every request. Passing the
        // comparer again keeps lookups case-insensitive.
        this.standardHandlers = standardHandlers.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);

        var regexAttributes = pages.SelectMany(
            p => p.RegexUrlAttributes,
            (p, r) => new { Page = p, Attr = r }
        );

        // Regex entries keep their declaration order across pages and attributes, and that order
        // decides precedence because the first match wins.
        this.regexHandlers = regexAttributes.Select(
            r => new RegexHandlerInfo(r.Page.PageType, r.Attr.FullExpression)
        ).ToArray();
    }

    public override IHttpAsyncHandler GetHttpHandler(GetHandlerParams args)
    {
        // An exact match always wins over the regexes.
        if (!this.standardHandlers.TryGetValue(args.Url, out var handlerInfo))
        {
            // Regexes are tried in array order, and IsMatch succeeds anywhere in the URL unless
            // the expression anchors itself.
            handlerInfo = this.regexHandlers.FirstOrDefault(r => r.MatchExpression.IsMatch(args.Url));
        }

        if (handlerInfo != null)
            return handlerInfo.Factory(args);

        return null;
    }

    private static IEnumerable<PageFreePageInfo> FindAllPageFreePages(Assembly assembly)
    {
        foreach (var type in assembly.GetTypes())
        {
            // Abstract types are skipped because a factory could not construct them.
            if (type.IsAbstract)
                continue;

            var pageInfo = new PageFreePageInfo
            {
                PageType = type,
                CanonicalUrlAttribute = type.GetCustomAttribute<CanonicalUrlAttribute>(),
                AlternateUrlAttributes = new List<AlternateUrlAttribute>(type.GetCustomAttributes<AlternateUrlAttribute>()).ToArray(),
                RegexUrlAttributes = new List<RegexUrlAttribute>(type.GetCustomAttributes<RegexUrlAttribute>()).ToArray()
            };

            // Only types with at least one URL attribute are returned; every other type is
            // ignored.
            if (pageInfo.CanonicalUrlAttribute != null || pageInfo.AlternateUrlAttributes.Length > 0 || pageInfo.RegexUrlAttributes.Length > 0)
                yield return pageInfo;
        }
    }
    private static void ValidateAttributes(IEnumerable<PageFreePageInfo> pages)
    {
        foreach (var page in pages)
        {
            // Each page must implement IHttpAsyncHandler because the generated factory returns the
            // new instance as that interface.
            if (!typeof(IHttpAsyncHandler).IsAssignableFrom(page.PageType))
                throw new InvalidOperationException(page.PageType.FullName + " does not implement IHttpAsyncHandler.");
        }

        // Canonical URLs are compared without regard to case, and a duplicate is rejected with the
        // name of the type that claimed it first.
        var canonicalUrls = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        foreach (var page in pages)
        {
            if (page.CanonicalUrlAttribute != null)
            {
                if (canonicalUrls.TryGetValue(page.CanonicalUrlAttribute.CanonicalUrl, out var existing))
                    throw new InvalidOperationException("Canonical URL " + page.CanonicalUrlAttribute.CanonicalUrl + " has already been associated with " + existing.FullName);

                canonicalUrls.Add(page.CanonicalUrlAttribute.CanonicalUrl, page.PageType);
            }
        }

        var alternateUrls = new Dictionary<string, PageFreePageInfo>(StringComparer.OrdinalIgnoreCase);
        foreach (var page in pages)
        {
            foreach (var attr in page.AlternateUrlAttributes)
            {
                // An alternate URL may not equal any canonical URL or another alternate URL. A
                // redirecting alternate also needs a canonical URL on its own page to redirect to.
                if (canonicalUrls.TryGetValue(attr.AlternateUrl, out var existing))
                    throw new InvalidOperationException("Alternate URL " + attr.AlternateUrl + " is already the canonical URL for " + existing.FullName);
                if (alternateUrls.TryGetValue(attr.AlternateUrl, out var existingPage))
                    throw new InvalidOperationException("Alternate URL " + attr.AlternateUrl + " is already an alternate URL for " + existingPage.PageType.FullName);
                if (attr.RedirectType != RedirectType.None && page.CanonicalUrlAttribute == null)
                    throw new InvalidOperationException($"Alternate URL {attr.AlternateUrl} has no canonical URL on {page.PageType.FullName} to redirect to");

                alternateUrls.Add(attr.AlternateUrl, page);
            }
        }

        foreach (var page in pages)
        {
            foreach (var attr in page.RegexUrlAttributes)
            {
                try
                {
                    // Building the Regex only checks that the pattern parses; it uses default
                    // options, unlike the matcher built later.
                    _ = new Regex(attr.FullExpression);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException($"Could not parse Regex URL {attr.FullExpression} on {page.PageType.FullName}: {ex.Message}", ex);
                }
            }
        }
    }

    private sealed class PageFreePageInfo
    {
        public Type PageType;
        public CanonicalUrlAttribute CanonicalUrlAttribute;
        public AlternateUrlAttribute[] AlternateUrlAttributes;
        public RegexUrlAttribute[] RegexUrlAttributes;
    }
    private sealed class RegexHandlerInfo : HandlerInfo
    {
        public RegexHandlerInfo(Type pageType, string matchExpression)
            : base(pageType, true)
        {
            // IgnoreCase matches the case-insensitive dictionary lookup, ExplicitCapture leaves
            // unnamed groups uncaptured, and Compiled trades startup time for faster matching.
            this.MatchExpression = new Regex(matchExpression, RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
        }

        public Regex MatchExpression { get; }
    }
    private sealed class AlternateUrlInfo : HandlerInfo
    {
        public AlternateUrlInfo(Type pageType, RedirectType redirectType, string canonicalUrl, bool copyQueryString)
            : base(pageType, redirectType == RedirectType.None)
        {
            this.RedirectType = redirectType;
            this.CanonicalUrl = canonicalUrl;
            this.CopyQueryString = copyQueryString;
            // For any redirect type other than None, the factory builds a new RedirectHandler for
            // the canonical URL on each call. The redirect is permanent only for
            // RedirectType.Permanent and copies the query string if configured.
            if (redirectType != RedirectType.None)
                this.Factory = a => new RedirectHandler(this.CanonicalUrl, this.RedirectType == RedirectType.Permanent, this.CopyQueryString).GetHttpHandler(a);
        }

        public RedirectType RedirectType { get; }
        public string CanonicalUrl { get; }
        public bool CopyQueryString { get; }
    }
    private sealed class CanonicalUrlInfo : HandlerInfo
    {
        public CanonicalUrlInfo(Type pageType)
            : base(pageType, true)
        {
        }
    }
    private abstract class HandlerInfo
    {
        protected HandlerInfo(Type pageType, bool generateFactory)
        {
            this.PageType = pageType;
            if (generateFactory)
                this.Factory = GetStaticFactory(pageType);
        }

        public Type PageType { get; }
        public Func<GetHandlerParams, IHttpAsyncHandler> Factory { get; protected set; }

        private static Func<GetHandlerParams, IHttpAsyncHandler> GetStaticFactory(Type pageType)
        {
            // Emits a small method that ignores its GetHandlerParams argument, calls the page
            // type's public parameterless constructor and returns the new object. If the type has
            // no such constructor, GetConstructor returns null and the Emit call throws while the
            // handler is being built.
            var dm = new DynamicMethod(string.Empty, typeof(IHttpAsyncHandler), new Type[] { typeof(GetHandlerParams) }, pageType);
            var il = dm.GetILGenerator();

            // Each call creates a new instance, so this factory never shares a page between
            // requests.
            il.Emit(OpCodes.Newobj, pageType.GetConstructor(Type.EmptyTypes));
            il.Emit(OpCodes.Ret);

            return (Func<GetHandlerParams, IHttpAsyncHandler>)dm.CreateDelegate(typeof(Func<GetHandlerParams, IHttpAsyncHandler>));
        }
    }
}
