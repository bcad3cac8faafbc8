/*
 * Writes HTML to a wrapped TextWriter and keeps a stack of open tags, so end tags need no name and
 * indentation follows nesting depth. Text is buffered and reaches the wrapped writer only when the
 * next start or end tag is written, or on Flush with no tags open. A start tag is left without its
 * '>' so attributes can follow. Any later text, child tag or end tag writes that '>' first.
 * Callers pair each WriteStartTag with a WriteEndTag.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Web;
using Privobex.Web.Controls;

#nullable enable

namespace Privobex.Web;

public sealed class SlimHtmlTextWriter : TextWriter
{
    /// <summary>
    /// Void elements, matched case-insensitively; one ended right after its start tag and
    /// attributes is written as "&lt;br /&gt;" rather than getting an end tag.
    /// </summary>
    private static readonly FrozenSet<string> SelfClosingTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "area", "base", "br", "col", "command", "embed", "hr", "img", "input",
        "keygen", "link", "meta", "param", "source", "track", "wbr",
    }.ToFrozenSet(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Starting one of these, or any tag inside one, adds to inlineCount instead of resetting it to
    /// 1.
    /// </summary>
    private static readonly FrozenSet<string> NonIndentingTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "a", "i", "b", "em", "img", "span"
    }.ToFrozenSet(StringComparer.OrdinalIgnoreCase);

    private readonly TextWriter writer;
    private readonly Stack<string> tags = new();
    private readonly StringBuilder pendingContent = new();
    private readonly StringWriter pendingContentWriter;
    private bool disposed;
    private readonly int initialIndent;
    private readonly bool closeWriter;
    private bool tagClosed = true;
    private bool lineStart;
    /// <summary>
    /// A value of 1 in WriteStartTag, or 0 in WriteEndTag, makes the tag begin a new indented line.
    /// It starts at 1, so the first root tag raises it to 2 and is written with no leading line
    /// break.
    /// </summary>
    private int inlineCount = 1;

    public string IndentText { get; set; } = "  ";

    public SlimHtmlTextWriter(TextWriter writer) : this(writer, 0)
    {
    }

    public SlimHtmlTextWriter(TextWriter writer, int initialIndentLevel) : this(writer, initialIndentLevel, false)
    {
    }
    public SlimHtmlTextWriter(TextWriter writer, int initialIndentLevel, bool closeWriter)
    {
        ArgumentNullException.ThrowIfNull(writer);

        this.writer = writer;
        this.initialIndent = initialIndentLevel;
        this.closeWriter = closeWriter;
        this.pendingContentWriter = new StringWriter(this.pendingContent);
    }

    public override Encoding Encoding => this.writer.Encoding;
    public int IndentLevel => (this.tags.Count + this.initialIndent);
    public string? CurrentTag => this.tags.TryPeek(out var tag) ? tag : null;

    /// <summary>
    /// Determines whether indenting and newlines should be used when writing the HTML.
    /// </summary>
    public bool DisableFormatting { get; set; }

    /// <summary>
    /// Starts a new HTML tag.
    /// </summary>
    /// <param name="tagName">Tag name.</param>
    public void WriteStartTag(string tagName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(tagName);
        // Root tags, inline tags and children of inline tags extend the inline run; any other tag
        // resets it and starts its own line.
        if (this.tags.Count == 0 || NonIndentingTags.Contains(tagName) || NonIndentingTags.Contains(this.tags.Peek()))
            this.inlineCount++;
        else
            this.inlineCount = 1;

        this.EnsureTagClosed();

        // If the tag starts a new line, the buffered text first gets its own indented line, and
        // the tag then gets another.
        if (this.pendingContent.Length > 0)
        {
            if (this.inlineCount == 1)
                this.WriteIndent();
            this.WritePendingContent();
        }

        if (this.inlineCount == 1)
            this.WriteIndent();

        this.writer.Write('<');
        this.writer.Write(tagName);
        this.tags.Push(tagName);
        this.tagClosed = false;
    }
    /// <summary>
    /// Ends the currently open HTML tag.
    /// </summary>
    public void WriteEndTag()
    {
        if (this.tags.Count == 0)
            throw new InvalidOperationException("There are no open tags.");

        var tagName = this.tags.Pop();

        if (this.pendingContent.Length > 0)
        {
            this.EnsureTagClosed();
            this.WritePendingContent();
            // For a div holding a p: div raises inlineCount to 2 and p resets it to 1. Ending p
            // writes "</p>" on the same line and drops the count to 0, so ending div breaks the
            // line. The result is "<div>", "  <p></p>", "</div>".
            if (this.inlineCount == 0)
                this.WriteIndent();
            this.writer.Write("</");
            this.writer.Write(tagName);
            this.writer.Write('>');
        }
        else if (!this.tagClosed && SelfClosingTags.Contains(tagName))
        {
            this.writer.Write(" />");
        }
        else
        {
            this.EnsureTagClosed();
            if (this.inlineCount == 0)
                this.WriteIndent();
            this.writer.Write("</");
            this.writer.Write(tagName);
            this.writer.Write('>');
        }
        this.tagClosed = true;

        // Once the count reaches zero it stays there, so each further end tag also starts a new
        // line.
        if (this.inlineCount > 0)
            this.inlineCount--;
    }
    /// <summary>
    /// Writes an HTML attribute.
    /// </summary>
    /// <param name="name">Attribute name.</param>
    /// <param name="value">Attribute value.</param>
    public void WriteAttribute(string name, string? value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        // Attributes are accepted only while the start tag still lacks its '>'; after any content
        // or child tag this throws.
        this.ThrowIfNoOpenTag();

        this.writer.Write(' ');
        this.writer.Write(name);
        this.writer.Write("=\"");
        HttpUtility.HtmlAttributeEncode(value ?? string.Empty, this.writer);
        this.writer.Write('"');
    }
    /// <inheritdoc cref="Control.Classes"/>
    public void WriteClassAttribute(ClassCollection classes)
    {
        ArgumentNullException.ThrowIfNull(classes);
        this.ThrowIfNoOpenTag();

        // An empty collection writes no class attribute; each name is encoded, and names are
        // separated by single spaces.
        if (classes.Count > 0)
        {
            this.writer.Write(" class=\"");
            bool first = true;
            foreach (var className in classes)
            {
                if (!first)
                    this.writer.Write(' ');
                else
                    first = false;

                HttpUtility.HtmlAttributeEncode(className, this.writer);
            }
            this.writer.Write('"');
        }
    }
    /// <inheritdoc cref="Control.Attributes"/>
    public void WriteAttributes(AttributeCollection attributes)
    {
        ArgumentNullException.ThrowIfNull(attributes);
        this.ThrowIfNoOpenTag();

        if (attributes.Count > 0)
        {
            foreach (var (name, value) in attributes)
            {
                // Entries with a null value are skipped, whereas WriteAttribute writes a null
                // value as an empty string.
                if (value is not null)
                {
                    this.writer.Write(' ');
                    this.writer.Write(name);
                    this.writer.Write("=\"");
                    HttpUtility.HtmlAttributeEncode(value ?? string.Empty, this.writer);
                    this.writer.Write('"');
                }
            }
        }
    }

    public override void Write(string html)
    {
        if (string.IsNullOrEmpty(html))
            return;

        this.EnsureTagClosed();
        this.pendingContent.Append(html);
    }

    public void WriteEncodedText(string text)
    {
        if (string.IsNullOrEmpty(text))
            return;

        this.EnsureTagClosed();

        // The encoding writer wraps the same buffer, so encoded and raw text keep their order.
        HttpUtility.HtmlEncode(text, this.pendingContentWriter);
    }

    public override void Flush()
    {
        // Buffered text inside an open tag stays buffered until the end tag writes it.
        if (this.tags.Count == 0)
            this.WritePendingContent();

        this.writer.Flush();
    }
    public override void Write(char[] buffer, int index, int count)
    {
        this.EnsureTagClosed();
        this.pendingContent.Append(buffer, index, count);
    }
    public override void Write(char[] buffer) => this.Write(buffer, 0, buffer.Length);
    public override void Write(char value)
    {
        this.EnsureTagClosed();
        this.pendingContent.Append(value);
    }
    public override void Write(ReadOnlySpan<char> buffer)
    {
        if (buffer.IsEmpty)
            return;

        this.EnsureTagClosed();
        this.pendingContent.Append(buffer);
    }
    public override void WriteLine(ReadOnlySpan<char> buffer)
    {
        this.Write(buffer);
        this.pendingContent.AppendLine();
    }
    /// <summary>
    /// Disposes the wrapped writer only when the constructor's closeWriter flag asked for it.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            if (disposing)
            {
                this.Flush();
                this.pendingContentWriter.Dispose();
                if (this.closeWriter)
                    this.writer.Dispose();
                this.disposed = true;
            }

            this.disposed = true;
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Unless lineStart is set (it is cleared here if it is), writes a line break, then IndentText
    /// once for each open tag plus the initial indent.
    /// </summary>
    private void WriteIndent()
    {
        if (!this.DisableFormatting)
        {
            if (!this.lineStart)
                this.writer.WriteLine();
            else
                this.lineStart = false;
            for (int i = 0; i < this.IndentLevel; i++)
            {
                this.writer.Write(this.IndentText);
            }
        }
    }
    private void EnsureTagClosed()
    {
        if (!this.tagClosed)
        {
            this.writer.Write('>');
            this.tagClosed = true;
        }
    }
    private void WritePendingContent()
    {
        this.writer.Write(this.pendingContent);
        this.pendingContent.Clear();
    }
    /// <summary>
    /// Checks tagClosed rather than the stack, so a tag that already has content counts as not
    /// open.
    /// </summary>
    private void ThrowIfNoOpenTag()
    {
        if (this.tagClosed)
            ThrowNoTagOpen();
    }
    [DoesNotReturn]
    internal static void ThrowNoTagOpen() => throw new InvalidOperationException("There is no currently open tag.");
}
