#nullable enable

using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Web;

namespace Privobex.Web.Controls;

/// <summary>
/// Represents a custom HTML element.
/// </summary>
/// <remarks>
/// The `Element` class is used to create and manage custom HTML elements.
/// It provides properties and methods to manipulate the attributes, classes, and styles of an element.
/// </remarks>
public class Element : SimplePageControl, IMandatoryClientIdPolicyContainer, System.Web.UI.IAttributeAccessor
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Element"/> class with the specified element type.
    /// </summary>
    /// <param name="elementType">The element type name.</param>
    /// <exception cref="ArgumentException"><paramref name="elementType"/> is null or empty.</exception>
    public Element(string elementType)
    {
        ArgumentException.ThrowIfNullOrEmpty(elementType);
        this.ElementType = elementType;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="Element"/> class with the specified element type to an object array that specifies the body of the HTML element.
    /// </summary>
    /// <param name="elementType">The element type name.</param>
    /// <param name="content">The value to render.</param>
    /// <exception cref="ArgumentException"><paramref name="elementType"/> is null or empty.</exception>
    public Element(string elementType, object? content) : base(content)
    {
        ArgumentException.ThrowIfNullOrEmpty(elementType);
        this.ElementType = elementType;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="Element"/> class with the specified element type to an object array that specifies the body of the HTML element.
    /// </summary>
    /// <param name="elementType">The element type name.</param>
    /// <param name="content">The zero-or-more values to render.</param>
    /// <exception cref="ArgumentException"><paramref name="elementType"/> is null or empty.</exception>
    public Element(string elementType, params object?[] content) : base(content)
    {
        ArgumentException.ThrowIfNullOrEmpty(elementType);
        this.ElementType = elementType;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="Element"/> class with the specified element type to an object array that specifies the body of the HTML element.
    /// </summary>
    /// <param name="elementType">The element type name.</param>
    /// <param name="content">The zero-or-more values to render.</param>
    /// <exception cref="ArgumentException"><paramref name="elementType"/> is null or empty.</exception>
    public Element(string elementType, params ReadOnlySpan<object?> content) : base(content)
    {
        ArgumentException.ThrowIfNullOrEmpty(elementType);
        this.ElementType = elementType;
    }

    /// <summary>
    /// Occurs when the attribute collection of this element is being rendered.
    /// This allows the attribute collection to be changed before rendering.
    /// </summary>
    public event EventHandler<AttributeMungeEventArgs>? AttributeMunge;

    /// <summary>
    /// Gets an <see cref="AttributeCollection"/> object that contains the attributes declared in
    /// the opening tag of the HTML element.
    /// </summary>
    /// <value>
    /// An <see cref="AttributeCollection"/> object that contains the attributes
    /// declared in the opening tag of the HTML element.
    /// </value>
    public AttributeCollection Attributes { get; } = [];
    /// <summary>
    /// Gets an <see cref="AttributeCollection"/> object that contains the
    /// style attributes declared in the opening tag of the HTML element.
    /// </summary>
    /// <value>
    /// An <see cref="AttributeCollection"/> object that contains the style
    /// attributes declared in the opening tag of the HTML element.
    /// </value>
    public AttributeCollection Styles { get; } = [];
    /// <summary>
    /// Gets an <see cref="ClassCollection"/> object that contains the
    /// classes declared in the opening tag of the HTML element.
    /// </summary>
    /// <value>
    /// An <see cref="ClassCollection"/> object that contains the classes
    /// declared in the opening tag of the HTML element.
    /// </value>
    public ClassCollection Classes { get; } = [];

    /// <summary>
    /// Gets or sets the HTML element name (eg <c>div</c>)
    /// </summary>
    public string ElementType { get; protected set; }

    /// <summary>
    /// Gets or sets the "id" attribute of the HTML element..
    /// </summary>
    /// <value>
    /// The "id" attribute of the HTML element.
    /// </value>
    public string? ID
    {
        // The id lives in the Attributes collection, so ID and Attributes["id"] are two views of
        // one entry.
        get => this.Attributes["id"];
        set => this.Attributes["id"] = value;
    }
    /// <summary>
    /// Gets a value for cases in a custom control when the HTML element nested within it must have an ID specified for the control to be able to initialize properly.
    /// </summary>
    public bool? IsIdRequired { get; set; }

    /// <summary>
    /// Gets or sets the "style" attribute of the HTML element.
    /// </summary>
    /// <value>
    /// The "style" attribute of the HTML element.
    /// </value>
    /// <remarks>
    /// <para>E.g., "font-weight:bold;font-size:14.5pt;".</para>
    /// </remarks>
    public string? Style
    {
        // Style is the raw "style" attribute. It is separate from the Styles collection used by
        // Width and Height.
        get => this.Attributes["style"];
        set => this.Attributes["style"] = value;
    }
    /// <summary>
    /// Gets or sets the "title" attribute of the HTML element.
    /// </summary>
    /// <value>
    /// The "title" attribute of the HTML element.
    /// </value>
    public string? Title
    {
        get => this.Attributes["title"];
        set => this.Attributes["title"] = value;
    }

    /// <summary>
    /// Gets or sets the width of the HTML element.
    /// </summary>
    /// <value>
    /// A <see cref="CssUnit"/> that represents the width of the element, or
    /// <see langword="null"/>, which indicates that the property is not set.
    /// </value>
    public CssUnit? Width
    {
        // Returns null when the style is missing or not a simple integer with a known suffix, for
        // example "auto" or "1.5em".
        get => CssUnit.TryParse(this.Styles["width"]);
        // Setting null passes null to the width style entry, and a value is stored in its rendered
        // form, such as "20px".
        set => this.Styles["width"] = value?.ToString();
    }
    /// <summary>
    /// Gets or sets the height of the HTML element.
    /// </summary>
    /// <value>
    /// A <see cref="CssUnit"/> that represents the height of the element, or
    /// <see langword="null"/>, which indicates that the property is not set.
    /// </value>
    public CssUnit? Height
    {
        get => CssUnit.TryParse(this.Styles["height"]);
        set => this.Styles["height"] = value?.ToString();
    }

    /// <summary>
    /// Gets or sets the class attribute ("class" HTML attribute) of this element on the server.
    /// </summary>
    /// <value>
    /// The value of the class attribute.
    /// </value>
    public string? Class
    {
        // Converts through ClassCollection's implicit string operator, which gives "" for an empty
        // list, never null.
        get => this.Classes;
        [param: AllowNull]
        set
        {
            // Replaces all classes. Unlike Add, a blank value leaves the list empty.
            this.Classes.Clear();
            if (!string.IsNullOrWhiteSpace(value))
                this.Classes.Add(value);
        }
    }

    /// <summary>
    /// Gets or sets the inner text, with all HTML entities being replaced with their corresponding text.
    /// For example "&lt;" is rendered as "&amp;lt;".
    /// </summary>
    /// <value>
    /// A <see langword="string" /> representing the text content of the element.
    /// </value>
    public string InnerText
    {
        get
        {
            if (this.Controls.Count > 0)
            {
                var sb = new StringBuilder();
                foreach (var c in this.Controls)
                {
                    if (c is LiteralHtml lit)
                    {
                        // Encoded literals already hold plain text. Raw HTML literals are decoded
                        // so entities such as "&amp;" come back as "&". Any tags in raw HTML are
                        // kept as they are.
                        sb.Append(lit.WriteEncoded ? lit.Text : HttpUtility.HtmlDecode(lit.Text));
                    }
                    else if (c is Element ele)
                    {
                        // Nested elements contribute their own text recursively. Controls that are
                        // neither LiteralHtml nor Element contribute nothing.
                        sb.Append(ele.InnerText);
                    }
                }
                return sb.ToString();
            }
            return string.Empty;
        }
        [param: AllowNull]
        set
        {
            this.Controls.Clear();
            // Replaces all children with a single literal that is encoded on output, so the text
            // is never interpreted as markup.
            this.Controls.Add(new LiteralHtml(value ?? string.Empty, true));
        }
    }

    /// <summary>
    /// Gets or sets the content between the opening and closing tags of the element.
    /// </summary>
    /// <value>
    /// A <see langword="string" /> representing the HTML content of the element.
    /// </value>
    public string InnerHtml
    {
        get
        {
            using var sw = new StringWriter();
            // Disposes the HTML writer before reading the StringWriter, so any buffered output is
            // flushed into sw.
            using (var htmlWriter = new SlimHtmlTextWriter(sw))
            {
                this.WriteInnerHtml(htmlWriter);
            }

            return sw.ToString();
        }
        [param: AllowNull]
        set
        {
            this.Controls.Clear();
            this.Controls.Add(new LiteralHtml(value ?? string.Empty, false));
        }
    }

    /// <summary>
    /// Renders the HTML element to the specified HTML writer.
    /// </summary>
    /// <param name="writer">
    /// The <see cref="SlimHtmlTextWriter" /> that represents the output stream to write content to.
    /// </param>
    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        writer.WriteStartTag(this.ElementType);
        // Classes are written separately from Attributes, just after the start tag, so they do not
        // go through the Attributes collection.
        writer.WriteClassAttribute(this.Classes);
        if (this.Styles.Count == 0)
        {
            writer.WriteAttributes(this.Attributes);
        }
        else
        {
            // Styles (such as Width and Height) go into the style attribute, ahead of any raw Style.
            foreach (var attribute in this.Attributes)
            {
                if (!string.Equals(attribute.Key, "style", StringComparison.OrdinalIgnoreCase))
                    writer.WriteAttribute(attribute.Key, attribute.Value);
            }
            writer.WriteAttribute("style", string.Concat(this.Styles.Select(s => s.Key + ":" + s.Value + ";")) + this.Style);
        }
        this.WriteInnerHtml(writer);
        writer.WriteEndTag();
    }
    /// <summary>
    /// Renders the inner HTML of this element to the specified <see cref="SlimHtmlTextWriter"/>.
    /// </summary>
    /// <param name="writer">The <see cref="SlimHtmlTextWriter"/> to which to write.</param>
    protected virtual void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        foreach (var c in this.Controls)
            c.WriteHtml(writer);
    }

    private protected override void WriteHtmlInternal(SlimHtmlTextWriter writer)
    {
        // Handlers run before every render and can change Attributes just before they are written,
        // even when the element is not visible.
        this.AttributeMunge?.Invoke(this, new AttributeMungeEventArgs(this.Attributes));
        this.WriteHtml(writer);
    }

    string System.Web.UI.IAttributeAccessor.GetAttribute(string key) => this.Attributes[key];
    void System.Web.UI.IAttributeAccessor.SetAttribute(string key, string value) => this.Attributes[key] = value;
}
