using System.IO;
using System.Reflection;
using System.Web;

namespace Privobex.Web.ClientResources;

/// <summary>
/// General purpose client resources provided by Privobex.
/// </summary>
public static class TalroVelCR
{
    /// <summary>
    /// Static auto-property initializers run in textual order, so every resource must be declared
    /// above any resource that lists it as a dependency; a forward reference would pass null into
    /// the dependency list.
    /// </summary>
    private static ClientResource jqui_hackscss { get; } = CSS("jquery-ui-1.11.4/jquery-ui.hacks.css");
    private static ClientResource jqui_css { get; } = CSS("jquery-ui-1.11.4/jquery-ui.min.css");
    private static ClientResource jqui_themecss { get; } = CSS("jquery-ui-1.11.4/jquery-ui.theme.min.css");
    private static ClientResource jqui_structurecss { get; } = CSS("jquery-ui-1.11.4/jquery-ui.structure.min.css");
    private static ClientResource select2css { get; } = CSS("select2/select2.css");
    private static ClientResource jquery_timepickercss { get; } = CSS("jquery.timepicker/1.2.7/jquery.timepicker.css");
    /// <summary>
    /// Public script resources; each takes the resources it depends on after its path, so a page
    /// that asks for one also gets jQuery, stylesheets and other prerequisites.
    /// </summary>
    public static ClientResource AH { get; } = JS("AH/AH.js");
    public static ClientResource AhHideable { get; } = JS("AH/AhHideable.js", AH);
    public static ClientResource jquery { get; } = JS("jquery.min.js");
    /// <summary>
    /// The jQuery UI script depends on its four stylesheets as well as jQuery, so requesting it
    /// alone is enough to get the CSS tags written.
    /// </summary>
    public static ClientResource jqui_core { get; } = JS("jquery-ui-1.11.4/jquery-ui.min.js", jquery, jqui_css, jqui_structurecss, jqui_themecss, jqui_hackscss);
    public static ClientResource select2 { get; } = JS("select2/select2.min.js", jquery, select2css);
    /// <summary>
    /// This stylesheet is created inline because nothing else refers to it.
    /// </summary>
    public static ClientResource select2v5 { get; } = JS("select2.v5/select25.min.js", jquery, CSS("select2.v5/select25.min.css"));
    public static ClientResource ahTable { get; } = JS("AhTable/ah-table.js", jquery, AH);
    public static ClientResource jquery_timepicker { get; } = JS("jquery.timepicker/1.2.7/jquery.timepicker.min.js", jquery, jquery_timepickercss);
    public static ClientResource inedojq_formfield { get; } = JS("inedojq/inedojq_formfield.js", jquery, jqui_core);

    /// <summary>
    /// Paths are resolved against the assembly that holds this class, so the files must be embedded
    /// there.
    /// </summary>
    private static JavascriptResource JS(string name, params ReadOnlySpan<ClientResource> dependencies) => new(typeof(TalroVelCR).Assembly, name, dependencies);
    private static StylesheetResource CSS(string name) => new(typeof(TalroVelCR).Assembly, name);
}

/// <summary>
/// General purpose client resources provided by Privobex.
/// </summary>
public static class TalroVelWebCR
{
    /// <summary>
    /// Stylesheets of this assembly; none of them declare dependencies.
    /// </summary>
    public static ClientResource ModalStyle { get; } = TalroVelWebCSS("styles/modal.css");
    public static ClientResource NonmodalStyle { get; } = TalroVelWebCSS("styles/nonmodal.css");
    public static ClientResource DarkModeStyle { get; } = TalroVelWebCSS("styles/darkmode.css");
    public static ClientResource Modal_DarkModeStyle { get; } = TalroVelWebCSS("styles/modal.darkmode.css");

    /// <summary>
    /// Forwarding properties return the same instances as TalroVelCR, so a resource reached through
    /// either class is the same object.
    /// </summary>
    public static ClientResource inedojq_formfield => TalroVelCR.inedojq_formfield;
    /// <summary>
    /// The dependencies jquery and jqui are expression-bodied properties that forward to TalroVelCR,
    /// so they are already initialized when this initializer runs, even though they are declared
    /// further down.
    /// </summary>
    public static ClientResource inedojq_frameddialog { get; } = TalroVelWebJS("inedojq/inedojq_frameddialog.js", jquery, jqui);
    public static ClientResource jquery => TalroVelCR.jquery;
    public static ClientResource jquery_timepicker => TalroVelCR.jquery_timepicker;
    public static ClientResource ace { get; } = TalroVelWebJS("ace/ace.js");
    public static ClientResource ace_dark_theme { get; } = TalroVelWebJS("ace/theme-tomorrow_night_eighties.js");
    public static ClientResource knockout { get; } = TalroVelWebJS("knockout/knockout-3.3.0.min.js");
    /// <summary>
    /// This depends on inedojq_frameddialog, so that property must stay declared above this one.
    /// </summary>
    public static ClientResource knockout_modal { get; } = TalroVelWebJS("KoExtensions/knockout-modal.js", knockout, inedojq_frameddialog);
    public static ClientResource knockout_mapping { get; } = TalroVelWebJS("knockout/knockout.mapping-2.4.1.js", knockout);
    public static ClientResource select2 => TalroVelCR.select2;
    public static ClientResource AH => TalroVelCR.AH;
    public static ClientResource jqui_core => TalroVelCR.jqui_core;
    /// <summary>
    /// Alias kept so both names refer to the same jQuery UI resource.
    /// </summary>
    public static ClientResource jqui => jqui_core;
    public static ClientResource inedojq_actionhyperlink { get; } = TalroVelWebJS("inedojq/inedojq_actionhyperlink.js", TalroVelCR.jquery);
    public static ClientResource inedojq_simplefilter { get; } = TalroVelWebJS("inedojq/inedojq_simplefilter.js", TalroVelCR.AH);
    public static ClientResource inedojq_codeeditor { get; } = TalroVelWebJS("inedojq/inedojq_codeeditor.js", jquery, ace);
    public static ClientResource inedojq_initmodal { get; } = TalroVelWebJS("inedojq/inedojq_initmodal.js", TalroVelCR.jquery);
    public static ClientResource ah_koautocomplete { get; } = TalroVelWebJS("AH/ko/ahautocomplete.js", knockout);
    public static ClientResource ah_kodragdrop { get; } = TalroVelWebJS("AH/ko/ahdragdrop.js", knockout);
    public static ClientResource inedojq_AhTabbedContainer { get; } = TalroVelWebJS("inedojq/inedojq_AhTabbedContainer.js", jquery);
    public static ClientResource DP { get; } = TalroVelWebJS("DP/dp.js", jquery, knockout, knockout_mapping);
    public static ClientResource dp_filter { get; } = TalroVelWebJS("DP/components/dp-filter.js", DP);
    public static ClientResource dp_otterscripteditor { get; } = TalroVelWebJS("DP/components/dp-otterscripteditor.js", DP, ace);
    public static ClientResource dp_statusimg { get; } = TalroVelWebJS("DP/components/dp-statusimg.js", DP);
    public static ClientResource dp_tagtextbox { get; } = TalroVelWebJS("DP/components/dp-tagtextbox.js", DP);
    public static ClientResource dp_timepicker { get; } = TalroVelWebJS("DP/components/dp-timepicker.js", DP, TalroVelCR.jquery_timepicker);
    public static ClientResource dp_validationsummary { get; } = TalroVelWebJS("DP/components/dp-validationsummary.js", DP);

    /// <summary>
    /// Paths are resolved against the assembly that holds TalroVelWebCR.
    /// </summary>
    private static JavascriptResource TalroVelWebJS(string name, params ReadOnlySpan<ClientResource> dependencies) => new(typeof(TalroVelWebCR).Assembly, name, dependencies);
    private static StylesheetResource TalroVelWebCSS(string name, params ReadOnlySpan<ClientResource> dependencies) => new(typeof(TalroVelWebCR).Assembly, name, dependencies);
}

/// <summary>
/// Resource that represents a client-side JavaScript.
/// </summary>
public class JavascriptResource : ClientResource
{
    /// <summary>
    /// Not documented.
    /// </summary>
    /// <remarks>Not intended for general usage.</remarks>
    public JavascriptResource(string relativePath, params ReadOnlySpan<ClientResource> dependencies) : base((string)null, relativePath, dependencies) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="JavascriptResource"/> class.
    /// </summary>
    /// <param name="embeddedIn">Assembly that contains the file in its embedded resources.</param>
    /// <param name="relativePath">Path and filename of this script. Example: <c>Privobex.Web.Scripts.PrivobexForms.js</c>.</param>
    /// <param name="dependencies">Resource dependencies of this file.</param>
    public JavascriptResource(Assembly embeddedIn, string relativePath, params ReadOnlySpan<ClientResource> dependencies) : base(embeddedIn ?? throw new ArgumentNullException(nameof(embeddedIn)), relativePath, dependencies) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="JavascriptResource"/> class.
    /// </summary>
    /// <param name="embeddedIn">Name of the assembly that contains the file in its embedded resources.</param>
    /// <param name="relativePath">Path and filename of this script. Example: <c>Privobex.Web.Scripts.PrivobexForms.js</c>.</param>
    /// <param name="dependencies">Resource dependencies of this file.</param>
    public JavascriptResource(string embeddedIn, string relativePath, params ReadOnlySpan<ClientResource> dependencies) : base(embeddedIn, relativePath, dependencies)
    {
        // The base constructor receives the name before this check runs, so base must not depend
        // on a valid name having been checked first.
        if (string.IsNullOrEmpty(embeddedIn))
            throw new ArgumentNullException(nameof(embeddedIn));
    }

    /// <summary>Writes the client HTML to the writer.</summary>
    /// <param name="writer">Writer to write to.</param>
    /// <param name="resourceManager">Provides some context services for the client resource.</param>
    protected internal override void WriteHtml(SlimHtmlTextWriter writer, ClientResourceManager resourceManager)
    {
        // A self-closing script tag is not valid HTML, so this relies on WriteEndTag writing a
        // closing tag for script elements.
        writer.WriteStartTag("script");
        writer.WriteAttribute("type", "text/javascript");
        writer.WriteAttribute("src", this.ResolveUrl(resourceManager));
        writer.WriteEndTag();
    }
}

/// <summary>
/// Resource that represents a client-side KnockoutJS template.
/// </summary>
public sealed class KnockoutTemplateResource : ClientResource
{
    /// <summary>
    /// Initializes a new instance of the <see cref="KnockoutTemplateResource"/> class.
    /// </summary>
    /// <param name="embeddedIn">Assembly that contains the file in its embedded resources.</param>
    /// <param name="relativePath">Path and filename of this template. Example: <c>Privobex.Web.Scripts.PrivobexForms.js</c>.</param>
    public KnockoutTemplateResource(Assembly embeddedIn, string relativePath) : base(embeddedIn, relativePath) { }

    /// <summary>
    /// Gets or sets the ID of the template.
    /// </summary>
    public string TemplateId { get; set; }

    /// <summary>Writes the client HTML to the writer.</summary>
    /// <param name="writer">Writer to write to.</param>
    /// <param name="resourceManager">Provides some context services for the client resource.</param>
    protected internal override void WriteHtml(SlimHtmlTextWriter writer, ClientResourceManager resourceManager)
    {
        // The id is attribute-encoded because TemplateId is freely settable; a null TemplateId
        // encodes to an empty id.
        writer.Write("<script id=\"" + HttpUtility.HtmlAttributeEncode(this.TemplateId) + "\" type=\"text/html\">");
        // The template body is copied raw into the script element, so content containing
        // "</script>" would end the element early.
        using (var stream = this.Open(resourceManager))
        using (var reader = new StreamReader(stream, TalroVel.UTF8Encoding))
        {
            // The template is streamed in 4096-character chunks, so a large template is never read
            // into one string.
            char[] buffer = new char[4096];
            int count = reader.Read(buffer, 0, buffer.Length);
            while (count > 0)
            {
                writer.Write(buffer, 0, count);
                count = reader.Read(buffer, 0, buffer.Length);
            }
        }
        // This closing tag is written only after the reader is disposed; if reading throws, the
        // tag is never written.
        writer.Write("</script>");
    }
}

/// <summary>
/// Specified a relative path from the EXE calling this assembly to the root of its resources.
/// </summary>
/// <remarks>
/// This is useful when the consumer's resource locatoins does not match the assembly's embedded resource names.
/// Example: Say your library's embedded resource object is named "MyLibraryName.Web.x.js", and the consumer
/// has merged your assembly into their EXE and specified a "BaseNamespace" of "Foo.Bar.Merged" in their ILMerge
/// settings, then the JavascriptResource must be specified as ("Foo.Bar.Merged.Web.x.js").  If we want to hide this 
/// implementation detail, we can add this attribute to an assembly to specify the "RelativeRoot", which will be prepended 
/// to the value specified in the ClientResource itself.
/// </remarks>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
public sealed class SideBySideResourceRootAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SideBySideResourceRootAttribute"/> class.
    /// </summary>
    /// <param name="relativeRoot">Relative path from the entry EXE of the app to the root of this assembly's embedded resources</param>
    public SideBySideResourceRootAttribute(string relativeRoot)
    {
        // The value is stored as given; null is not rejected here.
        this.RelativeRoot = relativeRoot;
    }

    /// <summary>
    /// Gets the relative path from the EXE calling this assembly to the root of its resources.
    /// </summary>
    public string RelativeRoot { get; }
}

/// <summary>
/// Resource that represents a client-side Cascading Stylesheet.
/// </summary>
public class StylesheetResource : ClientResource
{
    /// <summary>
    /// Not documented.
    /// </summary>
    /// <remarks>Not intended for general usage.</remarks>
    public StylesheetResource(string relativePath, params ReadOnlySpan<ClientResource> dependencies) : base((string)null, relativePath, dependencies) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="StylesheetResource"/> class.
    /// </summary>
    /// <param name="embeddedIn">Assembly that contains the file in its embedded resources.</param>
    /// <param name="relativePath">Path and filename of this script. Example: <c>Privobex.Web.scripts.Privobex.css</c>.</param>
    /// <param name="dependencies">Resource dependencies of this file.</param>
    public StylesheetResource(Assembly embeddedIn, string relativePath, params ReadOnlySpan<ClientResource> dependencies) : base(embeddedIn ?? throw new ArgumentNullException(nameof(embeddedIn)), relativePath, dependencies) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="StylesheetResource"/> class.
    /// </summary>
    /// <param name="embeddedIn">Name of the assembly that contains the file in its embedded resources.</param>
    /// <param name="relativePath">Path and filename of this script. Example: <c>Privobex.Web.scripts.Privobex.css</c>.</param>
    /// <param name="dependencies">Resource dependencies of this file.</param>
    public StylesheetResource(string embeddedIn, string relativePath, params ReadOnlySpan<ClientResource> dependencies) : base(embeddedIn, relativePath, dependencies)
    {
        // The same check-after-base order as JavascriptResource applies here.
        if (string.IsNullOrEmpty(embeddedIn))
            throw new ArgumentNullException(nameof(embeddedIn));
    }
    /// <summary>Writes the client HTML to the writer.</summary>
    /// <param name="writer">Writer to write to.</param>
    /// <param name="resourceManager">Provides some context services for the client resource.</param>
    protected internal override void WriteHtml(SlimHtmlTextWriter writer, ClientResourceManager resourceManager)
    {
        // The href comes from ResolveUrl, so the stylesheet is served from wherever the resource
        // manager maps embedded resources.
        writer.WriteStartTag("link");
        writer.WriteAttribute("type", "text/css");
        writer.WriteAttribute("rel", "stylesheet");
        writer.WriteAttribute("href", this.ResolveUrl(resourceManager));
        writer.WriteEndTag();
    }
}
