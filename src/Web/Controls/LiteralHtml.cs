#nullable enable

using System.Diagnostics.CodeAnalysis;

namespace Privobex.Web.Controls;

/// <summary>
/// Represents an HTML literal.
/// </summary>
/// <remarks>
/// LiteralHtml objects safely contain both encoded and unencoded HTML, however can also be used for any other literal purpose.
/// </remarks>
public sealed class LiteralHtml : ISimpleControl
{
    /// <summary>
    /// Null is kept as null here and read back through Text as an empty string.
    /// </summary>
    private string? text;

    /// <summary>
    /// Initializes a new instance of a <see cref="LiteralHtml" /> control with an empty <see cref="P:Privobex.Web.Controls.LiteralHtml.Text" /> property.
    /// </summary>
    public LiteralHtml()
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="LiteralHtml" /> class with specified content and the encoding switch.
    /// </summary>
    /// <param name="text">The literal content to set the <see cref="Text" /> property to.</param>
    /// <param name="writeEncoded">If <see langword="true" />, indicates that content will be HTML encoded.</param>
    public LiteralHtml(string text, bool writeEncoded = false)
    {
        this.text = text;
        this.WriteEncoded = writeEncoded;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the control is rendered.
    /// </summary>
    public bool Visible { get; set; } = true;

    /// <summary>
    /// Cast instance of the <see cref="LiteralHtml"/> <see langword="class"/> to <see langword="string"/>.
    /// </summary>
    /// <param name="value">Value to cast.</param>
    /// <returns>The <see cref="Text"/> of <paramref name="value"/>.</returns>
    public static implicit operator string?(LiteralHtml value) => value.Text;
    /// <summary>
    /// Cast <see langword="string"/> to instance of the <see cref="LiteralHtml"/> <see langword="class"/>, with the <see cref="WriteEncoded"/> enabled.
    /// </summary>
    /// <param name="value">Value to cast.</param>
    /// <returns><paramref name="value"/> cast to <see cref="LiteralHtml"/>.</returns>
    public static implicit operator LiteralHtml(string? value) => new LiteralHtml(value!, true);

    /// <summary>
    /// Gets or sets the literal content.
    /// </summary>
    /// <value>
    /// The literal content. The default is an empty <see cref="System.String" />.
    /// </value>
    public string Text
    {
        get => this.text ?? string.Empty;
        [param: AllowNull]
        set => this.text = value;
    }

    /// <summary>
    /// Gets or sets a <see cref="T:System.Boolean" /> value that indicates whether the <see cref="Text" /> for the <see cref="LiteralHtml" /> should be encoded.
    /// </summary>
    /// <value>
    /// <see langword="true" /> if the the <see cref="Text" /> of the HTML element should be encoded; otherwise, <see langword="false" />.
    /// </value>
    public bool WriteEncoded { get; set; }

    /// <summary>
    /// Renders the <see cref="LiteralHtml" /> control to the specified HTML  writer.
    /// </summary>
    /// <param name="writer">
    /// The <see cref="SlimHtmlTextWriter" /> that represents the output stream to render HTML content on the client.
    /// </param>
    public void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        // When WriteEncoded is false, Text is written exactly as given, as raw markup.
        if (this.WriteEncoded)
        {
            writer.WriteEncodedText(this.Text);
        }
        else
        {
            writer.Write(this.Text);
        }
    }

    /// <summary>
    /// Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        using var sw = new StringWriter();
        // Declared after sw, so it is disposed first, which lets it flush before sw goes away.
        using var writer = new SlimHtmlTextWriter(sw);
        this.WriteHtml(writer);
        return sw.ToString();
    }
}
