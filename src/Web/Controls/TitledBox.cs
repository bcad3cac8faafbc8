/*
 * Builds a div with class titled-box whose first child is a TitledBoxHeading, followed by any
 * content. The heading is either built from an arbitrary object or passed in ready-made.
 * TitledBoxHeading writes a heading tag with an optional title attribute, then wraps its own child
 * controls in a div with class controls.
 */
using System;

namespace Privobex.Web.Controls
{
    public sealed class TitledBox : SimpleHtml.Div
    {
        public TitledBox(object heading)
        {
            ArgumentNullException.ThrowIfNull(heading);

            this.Classes.Add("titled-box");

            this.Heading = new TitledBoxHeading(heading);
            this.Controls.Add(this.Heading);
        }
        public TitledBox(object heading, object content)
        {
            ArgumentNullException.ThrowIfNull(heading, nameof(heading));

            this.Classes.Add("titled-box");

            this.Heading = new TitledBoxHeading(heading);
            // Passing heading and content in one Add keeps the heading first and expands the
            // content after it.
            this.Controls.Add(this.Heading, content);
        }
        public TitledBox(object heading, params ReadOnlySpan<object> content)
        {
            ArgumentNullException.ThrowIfNull(heading, nameof(heading));

            this.Classes.Add("titled-box");

            this.Heading = new TitledBoxHeading(heading);
            this.Controls.Add(this.Heading);
            // Span items are expanded one by one after the heading, in order.
            this.Controls.Add(content);
        }
        /// <summary>
        /// A ready-made heading is used as given, so its level, title and own controls carry over.
        /// </summary>
        public TitledBox(TitledBoxHeading heading)
        {
            ArgumentNullException.ThrowIfNull(heading, nameof(heading));

            this.Classes.Add("titled-box");

            this.Heading = heading;
            this.Controls.Add(this.Heading);
        }
        public TitledBox(TitledBoxHeading heading, object content)
        {
            ArgumentNullException.ThrowIfNull(heading, nameof(heading));

            this.Classes.Add("titled-box");

            this.Heading = heading;
            this.Controls.Add(this.Heading, content);
        }
        public TitledBox(TitledBoxHeading heading, params ReadOnlySpan<object> content)
        {
            ArgumentNullException.ThrowIfNull(heading, nameof(heading));

            this.Classes.Add("titled-box");

            this.Heading = heading;
            this.Controls.Add(this.Heading);
            this.Controls.Add(content);
        }

        public TitledBoxHeading Heading { get; }
    }
    public sealed class TitledBoxHeading : SimplePageControl
    {
        public TitledBoxHeading(object heading)
        {
            ArgumentNullException.ThrowIfNull(heading, nameof(heading));

            this.HeadingText = heading;
        }
        public TitledBoxHeading(object heading, object content)
            : base(content)
        {
            ArgumentNullException.ThrowIfNull(heading, nameof(heading));

            this.HeadingText = heading;
        }
        public TitledBoxHeading(object heading, params ReadOnlySpan<object> content)
            : base(content)
        {
            ArgumentNullException.ThrowIfNull(heading, nameof(heading));

            this.HeadingText = heading;
        }

        /// <summary>
        /// Used as-is in the tag name: the default 2 gives h2 and 3 gives h3; keep it within 1 to 6
        /// for a standard heading tag.
        /// </summary>
        public int HeadingLevel { get; set; } = 2;
        public object HeadingText { get; }
        public string Title { get; set; }

        protected override void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (!this.Visible)
                return;

            writer.WriteStartTag("h" + this.HeadingLevel);
            // A blank or whitespace title writes no attribute.
            if (!string.IsNullOrWhiteSpace(this.Title))
                writer.WriteAttribute("title", this.Title);

            // Strings are HTML-encoded, controls write their own markup, and any other value is
            // passed to the writer unchanged.
            switch (this.HeadingText)
            {
                case string s:
                    writer.WriteEncodedText(s);
                    break;
                case ISimpleControl sc:
                    sc.WriteHtml(writer);
                    break;
                default:
                    writer.Write(this.HeadingText);
                    break;
            }
            writer.WriteEndTag();

            // The base rendering is wrapped in a div with class controls, written only when the
            // heading has child controls.
            if (this.Controls.Count > 0)
            {
                writer.WriteStartTag("div");
                writer.WriteAttribute("class", "controls");

                base.WriteHtml(writer);

                writer.WriteEndTag();
            }
        }
    }
}
