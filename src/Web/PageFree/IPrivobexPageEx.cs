/*
 * Internal page contract that adds a settable title and separate control collections for head
 * content and main content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Web.UI;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.Web.PageFree
{
    internal interface IPrivobexPageEx : IPrivobexPage
    {
        string Title { get; set; }
        SimpleControlCollection HeadContent { get; }
        SimpleControlCollection MainContent { get; }
    }
}
