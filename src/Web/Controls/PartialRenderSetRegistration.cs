/*
 * Renders a script that, once the page is ready, passes the IDs of the given elements to
 * AhWeb.RegisterPartialRenderSet; each element is flagged as needing an ID.
 */
using System.Text.Json;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

public sealed class PartialRenderSetRegistration : Element
{
    private readonly Element[] elements;

    public PartialRenderSetRegistration(params Element[] elements) 
        : base("script")
    {
        this.Attributes["type"] = "text/javascript";

        this.elements = elements ?? throw new ArgumentNullException("elements");

        foreach (var element in this.elements)
            element.IsIdRequired = true;
    }

    protected override IEnumerable<ClientResource> GetClientResources()
    {
        yield return TalroVelWebCR.AH;
    }
    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        writer.Write("$(function(){");
        // The IDs go out as a JSON array, for example ["a","b"]; an empty element list gives [].
        writer.Write("AhWeb.RegisterPartialRenderSet(" + JsonSerializer.Serialize(this.elements.Select(t => t.ID)) + ");");
        writer.Write("});");
    }
}
