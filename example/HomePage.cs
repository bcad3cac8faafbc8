using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Example;

[CanonicalUrl("/")]
[PageTitle("Back end example")]
public sealed class HomePage : SimplePageBase
{
    public HomePage() => this.MainContent.Add(new H1("Back end example"), new P("Served by a page-free page."));
}
