/*
 * Renders a span with placeholder text plus an inline script that, once the page is ready, loads
 * the span's content from the URL Ajax.GetUrl builds for a static request delegate. The script
 * saves the span's initial HTML and can restore it before each load. When RefreshInterval is
 * positive, each completed load schedules the next one, so reloading repeats indefinitely.
 */
using System;
using System.Collections.Generic;
using Privobex.Web.ClientResources;
using Privobex.Web.Handlers;

namespace Privobex.Web.Controls;

/// <summary>
/// Loads the inner content using a jQuery .load() statement
/// </summary>
public sealed class AjaxBlock : Element
{
    private readonly Action<AhHttpContext> processRequestDelegate;

    public AjaxBlock(Action<AhHttpContext> processRequestDelegate)
        : base("span")
    {
        ArgumentNullException.ThrowIfNull(processRequestDelegate);

        // Instance delegates are rejected with ArgumentException; only static methods are
        // accepted.
        if (!Ajax.IsActuallyStaticMethod(processRequestDelegate.Method))
            throw new ArgumentException("processRequestDelegate is not static.");

        this.processRequestDelegate = processRequestDelegate;

        InnerText = "Loading...";
        ShowOriginalContentOnRefresh = true;

        // The script finds the span by this id, so one must always be rendered.
        IsIdRequired = true;
    }

    public int RefreshInterval { get; set; }
    public bool ShowOriginalContentOnRefresh { get; set; }
    public string QueryString { get; set; }

    protected override IEnumerable<ClientResource> GetClientResources()
    {
        return new[]
        {
            TalroVelCR.jquery
        };
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        base.WriteHtml(writer);

        writer.Write("<script type=\"text/javascript\">$(function(){");

        // h captures the span's HTML at page load ('Loading...' unless changed), which .html(h)
        // puts back before each reload when ShowOriginalContentOnRefresh is true.
        writer.Write("var h = $('#{0}').html();", this.ID);
        writer.Write("var fn = function(){");

        string url = Ajax.GetUrl(this.processRequestDelegate);
        // QueryString is added after '?' exactly as given, with no encoding.
        if (!string.IsNullOrWhiteSpace(this.QueryString))
            url += "?" + this.QueryString;

        // The third .load argument is the completion callback. With RefreshInterval 5000 it is
        // function(){ setTimeout(fn,5000);}, so the next load starts 5 seconds after the last one
        // finishes. With 0 or less it is null and content loads once.
        writer.Write("$('#{0}')" + (this.ShowOriginalContentOnRefresh ? ".html(h)" : "") + ".load('{1}', [], {2});",
            this.ID,
            url,
            this.RefreshInterval > 0 ? "function(){ setTimeout(fn," + RefreshInterval.ToString() + ");}" : "null");

        writer.Write("}; fn();");

        writer.Write("});</script>");
    }
}
