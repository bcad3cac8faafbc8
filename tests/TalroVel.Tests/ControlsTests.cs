/*
 * Builds controls in memory and checks the HTML they render, as whole strings or as fragments.
 * Covered are element trees with attributes, classes, styles and encoding; plain and AhTable
 * tables; inputs and their validation settings; selects; and layout and navigation parts. Info
 * boxes and button links follow, and last the order in which the client resources a control tree
 * needs are written. No web host is involved. Each control is rendered by its ToString, through
 * Html.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.UserSettingsNavigation;
using Privobex.Web.Handlers;
using Xunit;

namespace TalroVel.Tests;

public class ControlsTests
{
    /// <summary>
    /// ReplaceLineEndings makes rendered output and the raw-string expectations use "\n" alike, so
    /// the comparisons hold on any platform.
    /// </summary>
    private static string Html(SimplePageControl control) => control.ToString()!.ReplaceLineEndings("\n");

    [Fact]
    public void ElementTreeRendersAttributesClassesStylesAndEncoding()
    {
        var tree = new Div(
            new Span("a"),
            new A("/x?a=1&b=2", "link"),
            new Img("/i.png", "alt\"q"),
            new Ul(new Li("1"), new Ol(new Li("2"))),
            new Pre("  kept\n  as is"),
            new H1("title"),
            new Privobex.Web.Controls.SimpleHtml.ElementAttribute("data-x", "1"))
        {
            // Width = 100 is written into the style attribute as width:100px, ahead of the Style
            // text.
            Class = "box",
            Width = 100,
            Style = "color:red"
        };
        // A child added after construction is rendered last, and its InnerText "<b>" comes out
        // encoded as &lt;b&gt;.
        tree.Controls.Add(new P { InnerText = "<b>" });
        // Parsing lowercases the unit: "12PT" gives "12pt".
        Assert.Equal("12pt", CssUnit.Parse("12PT").ToString());

        // Span, a and img stay on the div's own line, while ul, pre, h1 and p start new lines. The
        // list items are indented one level per nesting. Pre keeps its leading spaces and newline,
        // the & in the href is written as &amp; and the quote in alt as &quot;.
        Assert.Equal("""
            <div class="box" data-x="1" style="width:100px;color:red"><span>a</span><a href="/x?a=1&amp;b=2">link</a><img alt="alt&quot;q" src="/i.png" />
              <ul>
                <li>1</li>
                <ol>
                  <li>2</li>
                </ol>
              </ul><pre>  kept
              as is</pre>
              <h1>title</h1>
              <p>&lt;b&gt;</p>
            </div>
            """.ReplaceLineEndings("\n"), Html(tree));
    }

    [Fact]
    public void TablesRenderHeadCellsAndAhTableOptions()
    {
        // TrHead turns its values into th cells; Tr turns its values into td cells, the int 1
        // included.
        Assert.Equal("""
            <table class="styled-table">
              <tr>
                <th>a</th>
                <th>b</th>
              </tr>
              <tr>
                <td>x</td>
                <td>1</td>
              </tr>
            </table>
            """.ReplaceLineEndings("\n"), Html(new StyledTable(new TrHead("a", "b"), new Tr("x", 1))));

        var table = Html(new AhTable(new AhTableHeaderRow(new AhTableHeaderCell("Name")), new AhTableRow(new AhTableCell("one"))) { ID = "t1", PageLength = 10, AllowSelecting = true });
        // PageLength and AllowSelecting become the data-pagelength and data-selecting="allow"
        // attributes.
        Assert.StartsWith("""<div class="ah-table" id="t1" data-pagelength="10" data-selecting="allow">""", table);
        // Selecting adds a checkbox cell to the header row.
        Assert.Contains("""<th><input type="checkbox" /></th>""", table);
        Assert.Contains("<td>one</td>", table);
        // The table ends with a script that calls AhTable.Init with the table's ID.
        Assert.EndsWith("AhTable.Init('t1', null);});</script>", table);
    }

    [Fact]
    public void ClassCollectionKeepsDistinctNamesInOrder()
    {
        // The double space between a and b yields no empty name: three names result.
        var classes = new ClassCollection("a  b c");
        Assert.Equal(["a", "b", "c"], classes.ToList());
        ((IList<string>)classes).Insert(3, "a");
        Assert.Equal("b c a", classes.ToString());
    }

    [Fact]
    public async Task InputsCarryTheirValuesAndValidationSettings()
    {
        // Required, MaxLength and FieldName are written as JSON, HTML-encoded, in
        // data-ahvalidator, and MaxLength also as a maxLength attribute.
        Assert.Equal("""<input type="text" maxLength="5" value="v" data-ahvalidator="{&quot;FieldName&quot;:&quot;Name&quot;,&quot;Required&quot;:true,&quot;MaxLength&quot;:5}" />""",
            Html(new AhTextInput { Required = true, MaxLength = 5, FieldName = "Name", Value = "v" }));
        Assert.Equal("""<textarea rows="3">x&lt;y</textarea>""", Html(new AhTextArea { Rows = 3, Value = "x<y" }));
        // The password input shows the placeholder "unchanged" and is followed by a hidden input.
        Assert.StartsWith("""<input type="password" placeholder="unchanged" data-ahvalidator="{&quot;Required&quot;:true}" /><input type="hidden" """, Html(new AhPasswordInput { Required = true }));
        Assert.Contains("""<input type="checkbox" value="checked" checked="checked" />Label""", Html(new AhCheckboxInput("Label") { Checked = true }));
        Assert.Contains("datepicker(", Html(new AhDateInput()));
        Assert.StartsWith("""<input type="text" style="width:100px;" />""", Html(new AhTimePicker()));
        // The .NET time format "h:mm tt" reaches the script as "g:i a".
        Assert.Contains("timeFormat:\"g:i a\"", Html(new AhTimePicker { TimeFormat = "h:mm tt" }));
        // "ax" contains "a" yet fails, so the pattern must match the whole value, not just a part
        // of it.
        Assert.False((await new AhTextInput { Pattern = "a|b", Value = "ax" }.DoValidateAsync()).IsValid);

        Assert.Equal("""
            <select data-ahvalidator="{&quot;Required&quot;:true}">
              <option value="a">A</option>
              <option value="b" selected="selected">B</option>
            </select>
            """.ReplaceLineEndings("\n"), Html(new Select(new Option("A", "a"), new Option("B", "b", true)) { Required = true }));
        // Giving an item the group "G" wraps it in an optgroup with that label.
        Assert.Contains("""<optgroup label="G">""", Html(new SelectList(new SelectListItem("A", "a"), new SelectListItem("B", "b", true, "G"))));
        Assert.EndsWith(".select25({});</script>", Html(new Select2([new Option("A", "a")])));
        // Of the options x and y, only y, listed as chosen, is marked selected.
        Assert.Contains("""<option value="y" selected="selected">y</option>""", Html(new TagTextBox2(["x", "y"], ["y"])));
        Assert.Contains(".select25({placeholder: \"Pick\",})", Html(new TagTextBox2(["x"]) { Placeholder = "Pick" }));
    }

    [Fact]
    public void LayoutAndNavigationRender()
    {
        Assert.Contains("""<div class="titled-container">""", Html(new TitledContainer("T", "body")));
        Assert.Equal("""
            <ul class="tabs hollow">
              <li class="current-tab"><a href="/1">One</a></li>
              <li><a href="/2">Two</a></li>
            </ul>
            """.ReplaceLineEndings("\n"), Html(new HollowTabs(new Tab("One", "/1", true), new Tab("Two", "/2"))));
        Assert.StartsWith("""<ul class="breadcrumb">""", Html(new Breadcrumb(new Li("a"))));
        Assert.Contains("<h1>Title</h1>", Html(new Banner("Title")));
        Assert.Contains("""<a href="/p" title="Title"><h3>Title</h3><p>Desc</p></a>""", Html(new PickList([new PickListItem("/p", "Title", "Desc")])));

        // The dropdown's type User gives the icon span the class nav__user.
        var nav = new UserNavigationControls { Controls = { new NavigationDropdown(NavigationDropdownType.User, new Li(new A("/me", "Me"))) } };
        const string expected = """<div class="nav__dropdown" tabindex="-1"><span class="nav__icon nav__user"></span><div class="nav__container"><ul class="nav__navigation"><li><a href="/me">Me</a></li></ul></div></div>""";
        Assert.Contains(expected, Html(nav));
        // Rendering the same control twice must give the same markup, so rendering leaves no state
        // behind that changes later output.
        Assert.Contains(expected, Html(nav));
    }

    [Fact]
    public void BoxesAndButtonLinksRender()
    {
        // The box type's class comes before "info-box".
        Assert.Equal("""<div class="warning info-box">careful</div>""", Html(new InfoBox(InfoBoxType.Warning, "careful")));
        Assert.Equal("""<span class="success info-block solid">ok</span>""", Html(new InfoBlock(InfoBlockType.Success, "ok")));
        var culture = CultureInfo.CurrentCulture;
        // Under Turkish culture, lowercasing "I" gives a dotless ı, so the expected "info" class
        // shows the name is lowercased without regard to culture.
        CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
        try
        {
            Assert.Equal("""<span class="info-block solid info">i</span>""", Html(InfoBlock.Info("i")));
        }
        finally
        {
            // The culture is restored in finally, even when the assert fails, so later code on
            // this thread runs under the old culture.
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Contains("<h2>Head</h2>content", Html(new TitledBox("Head", "content")));

        Assert.Equal("""<a class="button red" href="/go">Go</a>""", Html(new ButtonLink("/go", "Go") { Color = ButtonColor.Red }));
        // Setting only the width keeps the other defaults: height 480, resizable true,
        // refreshOnClose false.
        Assert.Contains("onclick=\"$.inedojq_frameddialog(this.href,{resizable: true,refreshOnClose: false,width:300,height:480});return false;\"",
            Html(new OpenModalButtonLink("/m", "Modal") { ModalWidth = 300 }));
        Assert.Contains("redirectToOnClose: &quot;/a\\u0027b&quot;", Html(new OpenModalButtonLink("/m", "Modal") { RedirectToOnClose = "/a'b" }));
        var modal = new ModalHyperLink("/m", "M");
        Html(modal);
        // After an earlier render, the dialog call still appears only once, so rendering again
        // does not add the script a second time.
        Assert.Single(Regex.Matches(Html(modal), "inedojq_frameddialog"));
        // &#39; is the encoded apostrophe around the URL passed to window.open.
        Assert.Contains("window.open(&#39;/p&#39;", Html(new PopupButtonLink { Href = "/p" }));
        Assert.Contains("TriggerBlockedPostBack(this, true, &#39;click&#39;)", Html(new PostBackButtonLink("Save", () => { })));
        Assert.Contains("data-url=\"/act\"", Html(new ActionButtonLink(new ActionHandlerDirective("/act", new { id = 1 }), "Act")));

        var popup = Html(new PopupHyperlink("/p", "Pop") { Attributes = { ["onclick"] = "f();" } });
        // A custom onclick is appended after the built-in window.open call, never placed before
        // it.
        Assert.EndsWith("resizable=yes&#39;);f();\">Pop</a>", popup);
        Assert.DoesNotContain("f();window.open", popup);
    }

    [Fact]
    public void ClientResourcesAreWrittenDependenciesFirst()
    {
        var manager = new ClientResourceManager("/resources", p => p);
        // GetClientResourcesInternal gathers the resources the whole tree needs, the table's and
        // the time picker's together.
        manager.IncludeClientResources(new Div(new AhTable { ID = "t" }, new AhTimePicker()).GetClientResourcesInternal());
        var writer = new StringWriter();
        using (var html = new SlimHtmlTextWriter(writer))
            manager.WriteHtml(html);
        // Breaking the output between adjacent tags puts one tag on each line.
        var tags = writer.ToString().Replace("><", ">\n<").Split('\n');

        // A tag is found by its path followed by "?", the start of its query string; an absent
        // path gives -1.
        int IndexOf(string path) => Array.FindIndex(tags, t => t.Contains("/resources/TalroVel/" + path + "?"));
        // jQuery must be the very first tag.
        Assert.Equal(0, IndexOf("jquery.min.js"));
        Assert.True(IndexOf("AhTable/ah-table.js") > IndexOf("AH/AH.js"));
        Assert.True(IndexOf("jquery.timepicker/1.2.7/jquery.timepicker.min.js") > IndexOf("jquery.timepicker/1.2.7/jquery.timepicker.css"));
        // jQuery is written once, however many resources need it.
        Assert.Single(tags, t => t.Contains("jquery.min.js"));
        // The stylesheet is written as a link tag, not a script.
        Assert.StartsWith("<link", tags[IndexOf("jquery.timepicker/1.2.7/jquery.timepicker.css")]);
    }
}
