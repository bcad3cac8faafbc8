using System.Collections.Specialized;
using Microsoft.AspNetCore.Http;

namespace Privobex.Web;

/// <summary>
/// A response's headers as a NameValueCollection: read from the native response when it is made,
/// with every change written through to it.
/// </summary>
internal sealed class ResponseHeaderCollection : NameValueCollection
{
    private readonly IHeaderDictionary native;

    public ResponseHeaderCollection(IHeaderDictionary native)
        : base(StringComparer.OrdinalIgnoreCase)
    {
        this.native = native;
        foreach (var pair in native)
        {
            foreach (var value in pair.Value)
                base.Add(pair.Key, value);
        }
    }

    public override void Add(string? name, string? value)
    {
        base.Add(name, value);
        this.native.Append(name!, value);
    }
    public override void Set(string? name, string? value)
    {
        base.Set(name, value);
        this.native[name!] = value;
    }
    public override void Remove(string? name)
    {
        base.Remove(name);
        this.native.Remove(name!);
    }
    public override void Clear()
    {
        base.Clear();
        this.native.Clear();
    }
}
