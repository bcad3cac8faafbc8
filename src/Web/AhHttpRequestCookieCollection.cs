/*
 * Read-only view of the request's cookies that wraps each name and value in a new AhHttpCookie on
 * every lookup or enumeration, so changing those objects does not change the request.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace Privobex.Web;

public sealed class AhHttpRequestCookieCollection : IReadOnlyCollection<AhHttpCookie>
{
    private readonly IRequestCookieCollection cookies;

    internal AhHttpRequestCookieCollection(IRequestCookieCollection cookies)
    {
        this.cookies = cookies;
    }

    public AhHttpCookie this[string name]
    {
        get
        {
            // An unknown name gives null rather than throwing.
            if (!this.cookies.TryGetValue(name, out var value))
                return null;

            return new AhHttpCookie(name, value);
        }
    }

    public int Count => this.cookies.Count;

    public IEnumerator<AhHttpCookie> GetEnumerator()
    {
        foreach (var item in this.cookies)
            yield return new AhHttpCookie(item.Key, item.Value);
    }

    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
}
