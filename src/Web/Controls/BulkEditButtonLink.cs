/*
 * Turns a button link into one that opens a modal whose URL carries the values gathered from an
 * AhTable by the client-side AhTable.GetValues. Before rendering, it appends '?' or '&' plus
 * ValuesPropertyName and '=' to Href. It then adds an onclick that builds the final URL in the
 * browser and passes close behavior and size options to AhModal.Create.
 */
using System.Linq;
using System.Threading.Tasks;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.Web.Controls;

/// <summary>
/// 'a href' element that shows a bulk edit form when clicked; the href attribute is populated with /?{ValuesPropertyName}=
/// </summary>
public class BulkEditButtonLink : ButtonLink
{
    public string ValuesPropertyName { get; set; } = "Values";

    public BulkEditButtonLink()
    {
    }

    public BulkEditButtonLink(string href, string text, AhTable valuesTable)
        : base(href, text)
    {
        this.ValuesTable = valuesTable;
    }

    public int? ModalWidth { get; set; }
    public int? ModalHeight { get; set; }
    public bool? RefreshOnClose { get; set; }
    public string RedirectToOnClose { get; set; }
    public PartialRenderDirective UpdateOnClose { get; set; }

    public AhTable ValuesTable { get; set; }

    protected internal override Task BeforeWriteHtmlAsync()
    {
        // For example, '/edit?x=1' becomes '/edit?x=1&Values=' and '/edit' becomes
        // '/edit?Values='. The script then appends the table values after the '='.
        this.Href = this.Href + (this.Href.Contains('?') ? "&" : "?") + this.ValuesPropertyName + "=";

        // Without a ValuesTable the id is empty, giving AhTable.GetValues('').
        var js = "this.href + AhTable.GetValues('" + this.ValuesTable?.ID + "')";

        var closeObj = new System.Text.Json.Nodes.JsonObject();
        // At most one close action is sent, chosen in this order: refresh, then redirect, then
        // partial-render targets.
        if (this.RefreshOnClose == true)
        {
            closeObj.Add("refreshOnClose", this.RefreshOnClose);
        }
        else if (!string.IsNullOrEmpty(this.RedirectToOnClose))
        {
            closeObj.Add("redirectToOnClose", this.RedirectToOnClose);
        }
        else if (this.UpdateOnClose.HasTargets)
        {
            closeObj.Add("updateOnClose", new System.Text.Json.Nodes.JsonArray([.. this.UpdateOnClose.GetTargetIds().Select(i => System.Text.Json.Nodes.JsonValue.Create(i))]));
        }

        var modalObj = new System.Text.Json.Nodes.JsonObject();
        // Unset sizes are left out, so AhModal.Create gets {} when neither is given.
        if (this.ModalHeight != null)
            modalObj.Add("height", this.ModalHeight);
        if (this.ModalWidth != null)
            modalObj.Add("width", this.ModalWidth);

        // Using += keeps any onclick already set. Whatever AhModal.Create returns decides whether
        // the browser follows the link.
        this.Attributes["onclick"] += $"return AhModal.Create({js}, {closeObj.ToJsonString()}, {modalObj.ToJsonString()});";

        return base.BeforeWriteHtmlAsync();
    }
}
