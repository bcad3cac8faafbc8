/*
 * Collects the client resources a page needs and writes their HTML in the order they were first
 * included, with each resource's dependencies written ahead of it. Resources are deduplicated by
 * path, and paths are mapped to disk through the supplied mapper for ClientResource.Open.
 */
using System.Collections.Generic;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;

namespace Privobex.Web.ClientResources;

public sealed class ClientResourceManager : ISimpleControl, IClientResourceHost
{
    private readonly Func<string, string> diskPathMapper;
    /// <summary>
    /// Keyed only on the resource, since OrderedResource equality ignores Index, so a path is
    /// stored once with the index of its first inclusion.
    /// </summary>
    private readonly HashSet<OrderedResource> resources = [];

    public ClientResourceManager(string baseResourceUrl, Func<string, string> diskPathMapper)
    {
        if (string.IsNullOrEmpty(baseResourceUrl))
            throw new ArgumentNullException(nameof(baseResourceUrl));

        // Normalised to exactly one trailing slash: '/res', '/res/' and '/res//' all become
        // '/res/'.
        this.BaseResourcePath = baseResourceUrl.TrimEnd('/') + "/";
        this.diskPathMapper = diskPathMapper ?? throw new ArgumentNullException(nameof(diskPathMapper));
    }

    public string BaseResourcePath { get; }

    public void IncludeClientResource(ClientResource resource)
    {
        if (resource == null)
            throw new ArgumentNullException(nameof(resource));

        // Index is the count before adding, giving 0, 1, 2 in inclusion order; a duplicate is
        // rejected and its dependencies are not revisited, which also ends dependency cycles.
        if (this.resources.Add(new OrderedResource(resource, this.resources.Count)))
        {
            foreach (var d in resource.Dependencies)
                this.IncludeClientResource(d);
        }
    }

    public void WriteHtml(SlimHtmlTextWriter writer)
    {
        var resources = this.resources.ToList();
        // HashSet enumeration order is not defined, so sorting by Index restores inclusion order.
        resources.Sort((r1, r2) => r1.Index.CompareTo(r2.Index));

        var rendered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in resources)
            this.WriteHtmlInternal(r.Resource, writer, rendered);
    }

    internal string MapPath(string relativePath)
    {
        // Paths starting with '/' go to the mapper unchanged; others are placed under
        // BaseResourcePath first.
        return relativePath.StartsWith("/")
            ? this.diskPathMapper(relativePath)
            : this.diskPathMapper(this.BaseResourcePath + relativePath);
    }

    private void WriteHtmlInternal(ClientResource resource, SlimHtmlTextWriter writer, HashSet<string> rendered)
    {
        // Marked before its dependencies are visited, so a dependency cycle ends here; the
        // resource is still written after them.
        if (rendered.Add(resource.ResourcePath))
        {
            foreach (var d in resource.Dependencies)
                this.WriteHtmlInternal(d, writer, rendered);

            resource.WriteHtml(writer, this);
        }
    }

    private readonly struct OrderedResource(ClientResource resource, int index) : IEquatable<OrderedResource>
    {
        public ClientResource Resource { get; } = resource;
        public int Index { get; } = index;

        public bool Equals(OrderedResource other)
        {
            if (ReferenceEquals(this.Resource, other.Resource)) return true;
            if (this.Resource == null || other.Resource == null) return false;
            return this.Resource.Equals(other.Resource);
        }

        public override bool Equals(object? obj)
        {
            if (obj is OrderedResource r)
                return this.Equals(r);

            return false;
        }

        public override int GetHashCode()
        {
            return this.Resource?.GetHashCode() ?? 0;
        }
    }
}
