/*
 * Emits an inline script that calls the inedojq_simplefilter client function with a map from
 * query-string parameter names to element IDs, along with a partial-render directive. Add
 * registers each parameter and requires its element to have an ID so the map can name it.
 * GetClientResources declares the script that the call needs. Nothing is written when the control
 * is hidden or when no parameter has been added.
 */
using System.Collections;
using static Privobex.TalroVel.Util;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls.Layout;

public sealed class SimpleFilter : Element, IEnumerable<KeyValuePair<string, Element>>
{
    private readonly PartialRenderDirective directive;
    private readonly Dictionary<string, Element> items = new Dictionary<string, Element>();

    public SimpleFilter(PartialRenderDirective directive)
        : base("script")
    {
        if (!directive.HasTargets)
        {
            throw new ArgumentNullException(nameof(directive));
        }

        this.directive = directive;
    }
    public SimpleFilter(params Element[] partialRenderElements)
        : this(new PartialRenderDirective(partialRenderElements))
    {
    }

    public void Add(string queryStringParamName, Element element)
    {
        // Each parameter name maps to one element, so a duplicate throws instead of replacing the
        // earlier entry.
        if (items.ContainsKey(queryStringParamName))
            throw new InvalidOperationException($"Query string param \"{queryStringParamName}\" is already associated with an element.");

        // Marks the element as needing an ID, which the map below reads.
        element.IsIdRequired = true;
        items.Add(queryStringParamName, element);
    }

    protected override IEnumerable<ClientResource> GetClientResources()
    {
        yield return TalroVelWebCR.inedojq_simplefilter;
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
        {
            return;
        }

        if (!this.items.Any())
        {
            return;
        }

        writer.Write("<script type=\"text/javascript\">$(function(){");
        writer.Write("inedojq_simplefilter(");
        // For example, Add("q", box) puts "q" mapped to box's ID into map; useHash is always
        // false.
        JavaScript.WriteJson(writer, new
        {
            map = items.ToDictionary(k => k.Key, k => k.Value.ID),
            useHash = false,
            simpleRenderMap = directive.ToJsObject()
        });
        writer.Write(");");

        writer.WriteLine("});</script>");
    }

    IEnumerator<KeyValuePair<string, Element>> IEnumerable<KeyValuePair<string, Element>>.GetEnumerator() => this.items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => this.items.GetEnumerator();
}
