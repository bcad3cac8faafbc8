/*
 * Renders a placeholder element holding LoadingContent, followed by a script that loads the
 * element's content from the URL Ajax.GetUrl builds for a sync or async handler delegate,
 * optionally repeating on a timer. It is not an Element: its id comes through
 * IMandatoryClientIdPolicyContainer, whose IsIdRequired is always true, and that id targets both
 * the tag and the script.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Handlers;

namespace Privobex.Web.Controls;

public class AjaxDelegateRenderer : ISimpleControl, IMandatoryClientIdPolicyContainer
{
    /// <summary>
    /// Computed once in the constructor; query arguments are added only at render time.
    /// </summary>
    private string ajaxUrl;

    string IMandatoryClientIdPolicyContainer.ID { get; set; }
    bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

    public string ElementName { get; set; } = "div";
    public bool ShowLoadingContentOnRefresh { get; set; } = true;
    public ISimpleControl LoadingContent { get; set; } = new InfoBlock("Loading...") { BlockType = InfoBlockType.Executing, Solid = false };
    public virtual NameValueCollection QueryStringArguments { get; } = new NameValueCollection();

    public AjaxDelegateRenderer(Action<AhHttpContext> processRequestDelegate)
    {
        this.ajaxUrl = Ajax.GetUrl(processRequestDelegate);
    }
    public AjaxDelegateRenderer(Func<AhHttpContext, Task> processRequestAsyncDelegate)
    {
        this.ajaxUrl = Ajax.GetUrl(processRequestAsyncDelegate);
    }

    public int RefreshInterval { get; set; }

    void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer)
    {
        var querystring = new StringBuilder();
        // Builds ?key=value&key=value with names and values URL-encoded. For example, a='x y'
        // gives ?a=x+y, and a key holding '1' and '2' gives a=1%2c2 because the collection joins
        // them with a comma. An empty collection adds nothing.
        if (this.QueryStringArguments?.Count > 0)
        {
            char sep = '?';
            foreach (var key in this.QueryStringArguments.AllKeys)
            {
                querystring.Append($"{sep}{HttpUtility.UrlEncode(key)}={HttpUtility.UrlEncode(this.QueryStringArguments[key])}");
                sep = '&';
            }
        }

        var id = ((IMandatoryClientIdPolicyContainer)this).ID;

        writer.Write($"<{this.ElementName} id=\"{id}\">");
        this.LoadingContent?.WriteHtml(writer);
        writer.Write("</" + this.ElementName + ">");

        writer.Write("<script type=\"text/javascript\">$(function(){");

        // h holds the rendered LoadingContent, which .html(h) restores before each load when
        // ShowLoadingContentOnRefresh is true.
        writer.Write("var h = $('#{0}').html();", id);
        writer.Write("var fn = function(){");
        // A positive RefreshInterval makes each completed load schedule fn again after that many
        // milliseconds. Otherwise the content loads once.
        writer.Write(
            "$('#{0}')" + (this.ShowLoadingContentOnRefresh ? ".html(h)" : "")  + ".load('{1}', [], {2});",
            id,
            this.ajaxUrl + querystring,
            this.RefreshInterval > 0 ? "function(){ setTimeout(fn," + RefreshInterval.ToString() + ");}" : "null");

        writer.Write("}; fn();");

        writer.Write("});</script>");
    }
}
