/*
 * Renders a span styled as an info block. Every constructor adds the info-block and solid classes,
 * and the type appears as another class named after the lowercased enum value. The factory methods
 * set the type through an object initializer, so it is applied after the constructor has added the
 * base classes.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

/// <summary>
/// Renders a solid or transparent message with a specific icon
/// </summary>
public class InfoBlock : Span
{
    public InfoBlock()
    {
        this.Classes.Add("info-block");
        this.Solid = true;
    }
    public InfoBlock(InfoBlockType type, params object[] content)
        : base(content)
    {
        this.BlockType = type;

        this.Classes.Add("info-block");
        this.Solid = true;
    }
    public InfoBlock(InfoBlockType type, object content)
        : base(content)
    {
        this.BlockType = type;

        this.Classes.Add("info-block");
        this.Solid = true;
    }
    public InfoBlock(params object[] content)
        : base(content)
    {
        this.Classes.Add("info-block");
        this.Solid = true;
    }
    public InfoBlock(object content)
        : base(content)
    {
        this.Classes.Add("info-block");
        this.Solid = true;
    }

    /// <summary>
    /// Backed only by the class list: reading checks for the solid class, and writing adds or
    /// removes it.
    /// </summary>
    public bool Solid
    {
        get => this.Classes.Contains("solid");
        set
        {
            if (value)
                this.Classes.Add("solid");
            else
                this.Classes.Remove("solid");
        }
    }

    private InfoBlockType blocktype;
    public InfoBlockType BlockType
    {
        get => this.blocktype;
        // Swaps the old type's class for the new one; for Warning the class is warning.
        // Constructors without a type never set it, so the first assignment removes the default
        // value's class, which they did not add.
        set
        {
            // Lowered invariantly, as InfoBox does, so the class is the same in every culture.
            this.Classes.Remove(this.blocktype.ToString().ToLowerInvariant());
            this.blocktype = value;
            this.Classes.Add(this.blocktype.ToString().ToLowerInvariant());
        }
    }

    public static InfoBlock Warning(params object[] content) => new(content) { BlockType = InfoBlockType.Warning };
    public static InfoBlock Error(params object[] content) => new(content) { BlockType = InfoBlockType.Error };
    public static InfoBlock Success(params object[] content) => new(content) { BlockType = InfoBlockType.Success };
    public static InfoBlock Info(params object[] content) => new(content) { BlockType = InfoBlockType.Info };
    public static InfoBlock Drifted(params object[] content) => new(content) { BlockType = InfoBlockType.Drifted };
    public static InfoBlock Pending(params object[] content) => new(content) { BlockType = InfoBlockType.Pending };
    public static InfoBlock Unknown(params object[] content) => new(content) { BlockType = InfoBlockType.Unknown };
    public static InfoBlock Executing(params object[] content) => new(content) { BlockType = InfoBlockType.Executing };
    public static InfoBlock None(params object[] content) => new(content) { BlockType = InfoBlockType.None };
}
