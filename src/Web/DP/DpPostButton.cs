using System.ComponentModel;
using Privobex.Web.Controls;

namespace Privobex.Web.DP
{
    /// <summary>
    /// Provides a simple element for posting data from a DpPageBase derived page.
    /// </summary>
    /// <remarks>
    /// Because this element does not contain the logic to shape and validate data, the returned HTML can be used with controls from frameworks 
    /// other than DpPageBase because the element itself does not need to interact with the page's Javascript model.
    /// </remarks>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class DpPostButton : Element
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DpPostButton"/> class.
        /// </summary>
        /// <param name="buttonText">Button text.</param>
        public DpPostButton(string buttonText) : this (buttonText, new ElementAttribute[0])
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DpPostButton"/> class.
        /// </summary>
        /// <param name="buttonText">Button text.</param>
        /// <param name="additionalAttribs">Additional attributes to include.</param>
        public DpPostButton(string buttonText, params ElementAttribute[] additionalAttribs)
            : base(
             "button",
             KoBind.DP("Post"),
             new ElementAttribute("class", "button"),
             additionalAttribs,
             buttonText
            )
        {
        }
    }
}
