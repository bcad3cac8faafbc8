/*
 * Attributes attach documentation metadata to classes and properties: example text, notes with
 * optional headings, placeholder text, a required marker, cross-references to other types, and
 * tags. Each stores its constructor argument in a read-only property, and optional extras are
 * settable named properties. All are inherited by derived types, and only PlaceholderText and
 * Required are limited to one per property.
 */
namespace Privobex.Documentation;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class ExampleAttribute: Attribute
{
    public ExampleAttribute(string text) => this.Text = text;
    public string Text { get; }
}
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class NoteAttribute : Attribute
{
    public NoteAttribute(string text) => this.Text = text;
    public string? Heading { get; set; }
    public string Text { get; }
}
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class PlaceholderTextAttribute : Attribute
{
    public PlaceholderTextAttribute(string text) => this.Text = text;
    public string Text { get; }
}
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class RequiredAttribute : Attribute;
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class SeeAlsoAttribute : Attribute
{
    public SeeAlsoAttribute(Type type) => this.Type = type;
    public string? Comments { get; set; }
    public Type Type { get; }
}
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class TagAttribute : Attribute
{
    public TagAttribute(string tag) => this.Tag = tag;
    public string Tag { get; }
}
