/*
 * Builds inline JavaScript for two kinds of links. Action posters call $.inedojq_actionhyperlink
 * with the link's data-url and a JSON options object. Modal openers call $.inedojq_frameddialog
 * with the href and an options literal. Both scripts end with 'return false;', so the browser does
 * not follow the link itself.
 */
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Privobex.Web.Controls;

internal static class CExtensionsEx
{
    internal static string BuildActionPostAttribute(this IActionPoster link)
    {
        // Without an action handler no script is produced and null is returned.
        if (link.ActionHandler == null)
            return null;

        var sw = new StringWriter();
        sw.Write("$.inedojq_actionhyperlink(this.getAttribute('data-url'),");
        // SwapMethod is the link's target in lower case. It is null unless the link is an A with a
        // target.
        TalroVel.Util.JavaScript.WriteJson(
            sw,
            new
            {
                ActionParameters = link.ActionHandler.Arguments,
                RefreshOnClose = link.RefreshOnClose,
                RedirectToOnClose = link.RedirectToOnClose,
                ConfirmationMessage = link.ConfirmationMessage,
                SwapMethod = (link as SimpleHtml.A)?.Target?.ToLower(),
                PartialRenderDirective = link.UpdateOnClose.ToJsObject()
            }
            );
        sw.Write(", this);return false;");
        return sw.ToString();
    }

    internal static string BuildOnClickAttribute(this IModalOpener link)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append('{');
        // bool.ToString gives 'True' or 'False', so lower-casing yields the JavaScript literals
        // true and false.
        sb.AppendFormat("resizable: {0}", link.Resizable.ToString().ToLower());
        sb.AppendFormat(",refreshOnClose: {0}", link.RefreshOnClose.ToString().ToLower());
        // The URL is written as an escaped JavaScript string, like the JSON options above.
        if (!string.IsNullOrEmpty(link.RedirectToOnClose))
            sb.AppendFormat(",redirectToOnClose: {0}", System.Web.HttpUtility.JavaScriptStringEncode(link.RedirectToOnClose, true));
        // The doubled braces are literal ones. For example, targets a and b give
        // ,partialrender:{targetIds:["a","b"]}.
        if (link.UpdateOnClose.HasTargets)
            sb.AppendFormat(",partialrender:{{targetIds:{0}}}", JsonSerializer.Serialize(link.UpdateOnClose.GetTargetIds()));
        // Sizes not above zero are omitted.
        if (link.ModalWidth > 0)
            sb.AppendFormat(",width:{0}", link.ModalWidth);
        if (link.ModalHeight > 0)
            sb.AppendFormat(",height:{0}", link.ModalHeight);
        sb.Append('}');

        return string.Format("$.inedojq_frameddialog(this.href,{0});return false;", sb.ToString());
    }
}
