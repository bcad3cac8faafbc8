namespace Privobex.Web.Controls
{
    /// <summary>
    /// Represents a &lt;style&gt; block.
    /// </summary>
    public sealed class StyleBlock : Element, ISimpleControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StyleBlock"/> class.
        /// </summary>
        public StyleBlock()
            : base("style")
        {
            // Added once at construction; it can still be changed through Attributes.
            this.Attributes["type"] = "text/css";
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="StyleBlock"/> class.
        /// </summary>
        /// <param name="styleText">CSS to render</param>
        public StyleBlock(string styleText)
            : this()
        {
            this.StyleText = styleText;
        }

        /// <summary>
        /// CSS to render
        /// </summary>
        public string StyleText { get; set; }

        /// <summary>
        /// Writes the inner HTML of this element.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            // StyleText is written raw, without encoding, because CSS must reach the browser
            // unaltered.
            writer.Write(this.StyleText);
        }
        protected override SimpleControlCollection CreateControlCollection()
        {
            // A style block cannot hold child controls; only StyleText is rendered.
            return SimpleControlCollection.NoControls;
        }
    }
}
