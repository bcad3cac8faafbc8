/*
 * Generic HTML element control built from an element type name, a free-form attribute collection
 * and child controls. It renders either through the page pipeline (Render with RenderChildren) or
 * standalone through WriteHtml and ToString. In the standalone path, WriteInnerHtml writes
 * ISimpleControl children through their own WriteHtml and literal controls as raw text. Whether an
 * id is emitted depends on the nearest IsIdRequired value up the parent chain, which defaults to
 * true. SetClientResources walks the whole subtree so each Element can register what it needs on a
 * host.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls.SimpleHtml
{
    public class Element : Control, IAttributeAccessor, IMandatoryClientIdPolicyContainer, ISimpleControl
    {
        public Element(string elementType)
        {
            // The element type becomes the tag name, so it cannot be empty.
            if (string.IsNullOrEmpty(elementType))
                throw new ArgumentNullException("elementType");

            this.Attributes = new NameValueCollection();
            this.ElementType = elementType;
        }

        public Element(string elementType, object content)
            : this(elementType)
        {
            if (content == null)
                throw new ArgumentNullException("content");

            // GetControls turns the content object into child controls, with this element passed
            // as the owner.
            foreach (var child in content.GetControls(this))
                this.Controls.Add(child);
        }

        public Element(string elementType, params object[] content)
            : this(elementType)
        {
            if (content == null)
                throw new ArgumentNullException("content");

            // Each argument is expanded in turn, so the children keep the argument order.
            foreach (var element in content)
            {
                foreach (var child in element.GetControls(this))
                    this.Controls.Add(child);
            }
        }

        /// <summary>Gets the HTML element type.</summary>
        public string ElementType { get; }

        /// <summary>Gets the value of the "class" attribute.</summary>
        public string Class
        {
            get => this.Attributes["class"];
            set => this.Attributes["class"] = value;
        }
        /// <summary>Gets the value of the "style" attribute.</summary>
        public string Style
        {
            get => this.Attributes["style"];
            set => this.Attributes["style"] = value;
        }
        /// <summary>Gets or sets the text content (html-decoded on get, html-encoded on set).</summary>
        public string InnerText
        {
            get
            {
                if (!this.HasControls())
                    return string.Empty;

                // A lone LiteralHtml flagged for encoding already holds plain text and is returned
                // as is; one holding HTML is decoded.
                if (this.Controls.Count == 1
                    && this.Controls[0] is LiteralHtml lit)
                {
                    return lit.WriteEncoded ? lit.Text : HttpUtility.HtmlDecode(lit.Text);
                }
                else
                {
                    var sb = new StringBuilder();
                    // With several children, only the LiteralHtml ones contribute; other controls
                    // add nothing to the text.
                    foreach (var literal in this.Controls.OfType<LiteralHtml>())
                    {
                        sb.Append(literal.WriteEncoded ? literal.Text : HttpUtility.HtmlDecode(literal.Text));
                    }
                    return sb.ToString();
                }
            }
            set
            {
                this.Controls.Clear();
                // The new literal is flagged for encoding, so "a<b" is kept as plain text and
                // InnerHtml reports it as "a&lt;b".
                this.Controls.Add(new LiteralHtml(value ?? string.Empty, true));
            }
        }
        /// <summary>Gets or sets the html content (unchanged).</summary>
        public string InnerHtml
        {
            get
            {
                if (!this.HasControls())
                    return string.Empty;

                if (this.Controls.Count == 1
                    && this.Controls[0] is LiteralHtml lit)
                {
                    // Text set through InnerText is encoded, as the mixed-children path writes it.
                    return lit.WriteEncoded ? HttpUtility.HtmlEncode(lit.Text) : lit.Text;
                }
                else
                {
                    // Mixed children are rendered through WriteInnerHtml, the same path WriteHtml
                    // uses.
                    using (var textWriter = new StringWriter())
                    using (var htmlWriter = new HtmlTextWriter(textWriter))
                    {
                        this.WriteInnerHtml(htmlWriter);
                        return textWriter.ToString();
                    }
                }
            }
            set
            {
                this.Controls.Clear();
                // The value is stored with encoding off, so it is written unchanged.
                this.Controls.Add(new LiteralHtml(value ?? string.Empty, false));
            }
        }

        /// <summary>
        /// Null defers to ancestors; true or false decides id output for this element and for any
        /// descendant without its own value.
        /// </summary>
        public bool? IsIdRequired { get; set; }
        /// <summary>
        /// Null values in this collection are skipped at render time, so assigning null to Class or
        /// Style leaves that attribute out.
        /// </summary>
        public NameValueCollection Attributes { get; }

        public override string ToString()
        {
            // A hidden element produces an empty string.
            if (!this.Visible)
                return string.Empty;

            using (var textWriter = new StringWriter())
            using (var htmlWriter = new HtmlTextWriter(textWriter))
            {
                this.WriteHtml(htmlWriter);
                return textWriter.ToString();
            }
        }

        protected virtual void AddAttributesToRender(HtmlTextWriter writer)
        {
            // An id is written when ID is set or the nearest policy asks for client ids, unless
            // Attributes already holds one, which is then written below.
            if (this.Attributes["id"] == null && (!string.IsNullOrEmpty(this.ID) || (!string.IsNullOrEmpty(this.ClientID) && this.IsClientIdRequired())))
            {
                writer.AddAttribute("id", this.ClientID);
            }
            // Keys are written in collection order, and a key explicitly set to null writes
            // nothing.
            foreach (string key in this.Attributes.AllKeys)
            {
                string value = this.Attributes[key];
                if (value != null)
                    writer.AddAttribute(key, value);
            }
        }
        protected override void OnPreRender(EventArgs e)
        {
            // EnsureID assigns an automatic ID when none is set, so ClientID has a value for the
            // id attribute.
            if (this.IsClientIdRequired())
                this.EnsureID();

            base.OnPreRender(e);
        }
        /// <summary>
        /// Page-pipeline rendering; children go through RenderChildren rather than WriteInnerHtml.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            this.AddAttributesToRender(writer);
            writer.RenderBeginTag(this.ElementType);
            this.RenderChildren(writer);
            writer.RenderEndTag();
        }

        /// <summary>
        /// Override point for subclasses; the base adds nothing.
        /// </summary>
        protected virtual void AddRequiredClientResources(ClientResources.IClientResourceHost host)
        {
        }
        public void SetClientResources(ClientResources.IClientResourceHost host)
        {
            // The delegate is declared as null first so the lambda can call itself recursively.
            Action<Control> setClientResources = null;
            setClientResources = (control) =>
            {
                (control as Element)?.AddRequiredClientResources(host);
                foreach (Control child in control.Controls)
                    setClientResources(child);
            };

            // The walk starts at this element, so its own resources are added before those of its
            // descendants, depth first.
            setClientResources(this);
        }

        protected bool IsClientIdRequired()
        {
            bool defaultValue = true;
            // The element's own value wins, then the nearest ancestor with a value: an element set
            // to null inside a parent set to false gets false.
            for (Control current = this; current != null; current = current.Parent)
            {
                var isIdRequired = ((current as IMandatoryClientIdPolicyContainer)?.IsIdRequired);
                if (isIdRequired.HasValue)
                    return isIdRequired.Value;
            }

            return defaultValue;
        }

        string IAttributeAccessor.GetAttribute(string key)
        {
            return this.Attributes[key];
        }
        void IAttributeAccessor.SetAttribute(string key, string value)
        {
            this.Attributes[key] = value;
        }
        
        public virtual void WriteHtml(HtmlTextWriter writer)
        {
            if (!this.Visible)
                return;

            this.AddAttributesToRender(writer);
            writer.RenderBeginTag(this.ElementType);
            this.WriteInnerHtml(writer);
            writer.RenderEndTag();
        }
        /// <summary>
        /// ISimpleControl is checked first, so a child that is both kinds is written through
        /// WriteHtml; literal text is written unencoded.
        /// </summary>
        protected virtual void WriteInnerHtml(HtmlTextWriter writer)
        {
            foreach (var child in this.Controls)
            {
                var simple = child as ISimpleControl;
                if (simple != null)
                {
                    simple.WriteHtml(writer);
                    continue;
                }

                var lit = child as LiteralControl;
                if (lit != null)
                {
                    writer.Write(lit.Text);
                    continue;
                }

                // Other control types are not rendered here; each leaves an HTML comment naming
                // its type instead.
                writer.Write($"<!-- uninclused: {child.GetType().FullName} -->");
            }
        }
    }
}
