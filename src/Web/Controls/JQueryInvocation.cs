/*
 * Renders a script element that, once the page is ready, calls a named jQuery method on the
 * element with the target's ID and passes it JSON-serialized arguments.
 */
using System;
using System.Text.Json;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

public sealed class JQueryInvocation : Element
{
    private readonly IMandatoryClientIdPolicyContainer target;
    private readonly string methodName;
    private readonly object[] arguments;

    public JQueryInvocation(IMandatoryClientIdPolicyContainer target, string methodName, params object[] arguments)
        :base("script")
    {
        if (target == null)
            throw new ArgumentNullException("target");
        if (methodName == null)
            throw new ArgumentNullException("methodName");

        // The selector is built from the target's ID, so an Element target is made to render one.
        if (target is Element control)
            control.IsIdRequired = true;

        Attributes["type"] = "text/javascript";

        this.target = target;
        this.methodName = methodName;
        this.arguments = arguments;
    }

    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        writer.Write("$(function(){");//we don't use jq_ready here because all of our widgets are initialized after the page is generated, meaning all of the relevant ids will already be established
        writer.Write("$('#");
        writer.Write(this.target.ID);
        writer.Write("').");
        writer.Write(this.methodName);
        writer.Write('(');

        // Arguments become a comma-separated JSON list: method foo with (1, "a") on target ID x
        // writes $(function(){$('#x').foo(1,"a");});. A null array gives an empty call.
        if (arguments != null)
        {
            for (var i = 0; i < arguments.Length; i++)
            {
                if (i > 0)
                    writer.Write(",");

                var arg = arguments[i];
                writer.Write(JsonSerializer.Serialize(arg));
            }
        }

        writer.WriteLine(");});");
    }

    protected override IEnumerable<ClientResource> GetClientResources()
    {
        yield return TalroVelCR.jquery;
    }
}
