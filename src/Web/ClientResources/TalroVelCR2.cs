/*
 * Builds a static set of shared client resource objects for scripts and stylesheets, each created
 * once when the class is first used. Every script entry takes a relative path plus any number of
 * further resources, which are either earlier fields of this class or stylesheet objects made
 * inline, so the entries link to one another through these fields.
 */
using Privobex.Web.Controls;

namespace Privobex.Web.ClientResources
{
    public static class TalroVelCR2
    {
        /// <summary>
        /// Static field initializers run in textual order, so this must stay above every field that
        /// passes it; moving it lower would hand those constructors null.
        /// </summary>
        public static IClientResource jquery = new JavascriptResource("jQuery/jquery-1.10.2.min.js");
        public static IClientResource jquery_timepicker = new JavascriptResource("jQuery/jquery.timepicker/1.2.7/jquery.timepicker.min.js", jquery, new StylesheetResource("jQuery/jquery.timepicker/1.2.7/jquery.timepicker.css"));
        public static IClientResource jquery_cookie = new JavascriptResource("jQuery/jquery.cookie/1.3.1/jquery.cookie.js", jquery);
        public static IClientResource jqui = new JavascriptResource("JQuery/jquery-ui-1.11.4/jquery-ui.min.js",
            jquery,
            new StylesheetResource("JQuery/jquery-ui-1.11.4/jquery-ui.min.css"),
            new StylesheetResource("JQuery/jquery-ui-1.11.4/jquery-ui.structure.min.css"),
            new StylesheetResource("JQuery/jquery-ui-1.11.4/jquery-ui.theme.min.css")
        );
        public static IClientResource select2 = new JavascriptResource("jQuery/select2/select2.min.js", jquery, new StylesheetResource("jQuery/select2/select2.css"));
        /// <summary>
        /// The object initializer sets CharSet after the constructor returns, and only this entry
        /// sets it.
        /// </summary>
        public static IClientResource ace = new JavascriptResource("ace/ace.js") { CharSet = "utf-8" };

        public static IClientResource knockout = new JavascriptResource("knockout/knockout-3.3.0.min.js");
        public static IClientResource knockout_mapping = new JavascriptResource("knockout/knockout.mapping-2.4.1.js", knockout);

        /// <summary>
        /// Both jquery and jqui are declared above, so they are already built when this initializer
        /// runs.
        /// </summary>
        public static IClientResource inedojq_frameddialog = new JavascriptResource("jQuery/inedojq/inedojq_frameddialog.js", jquery, jqui);
        public static IClientResource inedojq_defaulter = new JavascriptResource("jQuery/inedojq/inedojq_defaulter.js", jquery);
        public static IClientResource inedojq_comboselect = new JavascriptResource("jQuery/inedojq/inedojq_comboselect.js", jquery, select2);
        public static IClientResource inedojq_actionhyperlink = new JavascriptResource("jQuery/inedojq/inedojq_actionhyperlink.js", jquery);
        public static IClientResource inedojq_codeeditor = new JavascriptResource("jQuery/inedojq/inedojq_codeeditor.js", jquery, ace);
        public static IClientResource inedojq_formfield = new JavascriptResource("jQuery/inedojq/inedojq_formfield.js", jquery, jqui);
        public static IClientResource inedojq_initmodal = new JavascriptResource("jQuery/inedojq/inedojq_initmodal.js", jquery);
    }
}
