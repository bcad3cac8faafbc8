/*
 * Hyperlink that can show an image, optionally followed by its text, and can make a click navigate
 * the parent window instead of the current one.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.Web.Controls
{
    [Undisclosed]
    public class ImageTextHyperLink : HyperLink
    {
        public ImageTextHyperLink()
        {
            // The onclick script is set at PreRender, so RedirectParentPage can still be changed
            // after construction; the script assigns the link's href to parent.location.
            this.PreRender += (s, e) =>
                {
                    if (this.RedirectParentPage)
                    {
                        this.OnClientClick = "if (parent) parent.location = this.href;";
                    }
                };
            ControlDefaulter.InitializeControl(this);
        }

        public virtual string AlternateText { get; set; }
        public virtual ImageTextHyperLink.ImageLocations ImageLocation { get; set; }
        /// <summary>
        /// OnClientClick is stored in the onclick attribute, so setting it replaces any earlier
        /// onclick value.
        /// </summary>
        public virtual string OnClientClick
        {
            get
            {
                return this.Attributes["onclick"];
            }
            set
            {
                this.Attributes["onclick"] = value;
            }
        }
        public virtual bool RedirectParentPage { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // When there is an image URL, the image is written first; NoText stops right after it,
            // and other locations add the encoded text in a span.
            if (!string.IsNullOrEmpty(this.ImageUrl))
            {
                if (this.ImageLocation == ImageTextHyperLink.ImageLocations.LeftWithText)
                {
                    writer.Write("<div>");
                }
                // ResolveUrl turns an app-relative "~/" path into a client path before encoding.
                writer.Write("<img src=\"{0}\" alt=\"{1}\" style=\"vertical-align:middle;\" />", HttpUtility.HtmlEncode(this.ResolveUrl(this.ImageUrl)), 
                    HttpUtility.HtmlEncode(this.AlternateText));
                if (this.ImageLocation == ImageTextHyperLink.ImageLocations.NoText)
                {
                    return;
                }
                writer.Write("<span style=\"vertical-align: middle; margin-left: 5px;\">" + HttpUtility.HtmlEncode(this.Text) + "</span>");
                writer.Write("</div>");
                return;
            }
            // Without an image, only the encoded text is written.
            if (!string.IsNullOrEmpty(this.Text))
            {
                writer.WriteEncodedText(this.Text);
            }
        }

        public enum ImageLocations
        {
            NoText = 0,
            LeftWithText = 1,
        }
    }
}
