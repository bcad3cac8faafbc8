/*
 * Picks the handler for a request URL from routes that a subclass declares. The subclass supplies
 * an exact-URL dictionary and an ordered array of conditional factories, both read once in the
 * constructor. GetHttpHandler tries the exact lookup first, then each conditional factory in array
 * order, and returns the first non-null handler, or null. The nested factories either create a new
 * handler per call, return one shared redirect handler, create only after a regex match, or check
 * a canonical root and pass on the length of the next path segment.
 */
using System.Collections.Frozen;
using System.Text.RegularExpressions;

namespace Privobex.Web.PageFree;

/// <summary>
/// AH automatic handler. Based on Handler.
/// </summary>
public abstract class PageFreeHandler2 : Privobex.Web.Handlers.Handler
{
    private readonly FrozenDictionary<string, HandlerFactory> simpleHandlers;
    private readonly HandlerFactory[] conditionalHandlers;

    /// <summary>
    /// Both abstract methods run inside this base constructor, before any derived constructor body,
    /// so overrides must not depend on fields the derived constructor sets.
    /// </summary>
    protected PageFreeHandler2()
    {
        var simpleHandlers = GetSimpleHandlers();
        // Passing the source comparer keeps its key rules, such as case-insensitivity, for lookups
        // in the frozen copy.
        this.simpleHandlers = simpleHandlers.ToFrozenDictionary(simpleHandlers.Comparer);
        this.conditionalHandlers = GetConditionalUrls();
    }

    protected abstract Dictionary<string, HandlerFactory> GetSimpleHandlers();
    protected abstract HandlerFactory[] GetConditionalUrls();

    public override IHttpAsyncHandler? GetHttpHandler(Privobex.Web.Handlers.GetHandlerParams args)
    {
        // An exact hit returns whatever that factory gives, even null, without trying the
        // conditional factories.
        if (this.simpleHandlers.TryGetValue(args.Url, out var factory))
        {
            return factory.GetHandler(args);
        }

        foreach (var item in this.conditionalHandlers)
        {
            var newHandler = item.GetHandler(args);
            if (newHandler != null)
                return newHandler;
        }

        return null;
    }

    protected abstract class HandlerFactory
    {
        private protected HandlerFactory()
        {
        }

        public abstract IHttpAsyncHandler? GetHandler(Privobex.Web.Handlers.GetHandlerParams a);
    }
    protected class HandlerFactory<THandler> : HandlerFactory
        where THandler : class, IHttpAsyncHandler, new()
    {
        /// <summary>
        /// A fresh handler instance is created for every request.
        /// </summary>
        public override IHttpAsyncHandler GetHandler(Privobex.Web.Handlers.GetHandlerParams a)
        {
            return new THandler();
        }
    }
    protected sealed class AlternateHandlerFactory : HandlerFactory
    {
        private readonly Privobex.Web.Handlers.RedirectHandler handler;
        public AlternateHandlerFactory(string alternateUrl, RedirectType redirectType, bool copyQueryString)
        {
            // The redirect handler is built once here and the same instance is returned for every
            // request; only RedirectType.Permanent maps to a permanent redirect.
            this.handler = new Privobex.Web.Handlers.RedirectHandler(alternateUrl, redirectType == PageFree.RedirectType.Permanent, copyQueryString);
        }
        public override IHttpAsyncHandler GetHandler(Privobex.Web.Handlers.GetHandlerParams a)
        {
            return this.handler;
        }
    }
    protected sealed class RegexHandlerFactory<THandler>(string regex) : HandlerFactory<THandler>
        where THandler : class, IHttpAsyncHandler, new()
    {
        public Regex UrlRegex { get; } = new Regex(regex, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public override IHttpAsyncHandler? GetHandler(Privobex.Web.Handlers.GetHandlerParams a)
        {
            // IsMatch finds a match anywhere in the URL unless the pattern itself is anchored.
            if (!this.UrlRegex.IsMatch(a.Url))
                return null;

            return base.GetHandler(a);
        }
    }
    protected sealed class CanonicalRegexHandlerFactory<THandler> : HandlerFactory
        where THandler : class, IPageFreeRegexHandler
    {
        public override IHttpAsyncHandler? GetHandler(Privobex.Web.Handlers.GetHandlerParams a)
        {
            int rootLen;

            // if the handler's IsUrlMatch method ever changes to not be this, this must change as well!
            var root = THandler.GetCanonicalUrl().TrimEnd('/');
            if (!a.Url.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                return null;

            // rootLen ends as the length of the first path segment after the root, or 0. With root
            // "/app/reg", "/app/reg" and "/app/reg/" give 0 and "/app/regx" returns null.
            // "/app/reg/12" gives 11-9=2, and "/app/reg/12/x" finds '/' at index 11, giving
            // 11-9=2.
            rootLen = a.Url.Length - root.Length;
            if (rootLen != 0)
            {
                if (a.Url[root.Length] != '/')
                    return null;

                if (rootLen != 1)
                {
                    rootLen = a.Url.IndexOf('/', root.Length + 1);
                    if (rootLen == -1)
                        rootLen = a.Url.Length - (root.Length + 1);
                    else
                        rootLen -= (root.Length + 1);
                }
                else
                {
                    rootLen = 0;
                }
            }

            return ActivatorUtilitiesEx.CreateInstance<THandler>(a, rootLen);
        }
    }
}
