/*
 * Renders a div styled as an info box: every constructor adds the info-box class, and the box type
 * becomes an extra class named by the lowercased enum value.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

/// <summary>
/// Renders a message box styled according to its type
/// </summary>
public class InfoBox : Div
{
    public InfoBox()
    {
        this.Classes.Add("info-box");
    }
    public InfoBox(params object[] content)
        : base(content)
    {
        this.Classes.Add("info-box");
    }
    public InfoBox(object content)
        : base(content)
    {
        this.Classes.Add("info-box");
    }
    public InfoBox(InfoBoxType boxType)
    {
        // Setting the type before adding info-box puts the type class ahead of info-box in the
        // class list.
        this.BoxType = boxType;
        this.Classes.Add("info-box");
    }
    public InfoBox(InfoBoxType boxType, params object[] content)
        : base(content)
    {
        this.BoxType = boxType;
        this.Classes.Add("info-box");
    }
    public InfoBox(InfoBoxType boxType, object content)
        : base(content)
    {
        this.BoxType = boxType;
        this.Classes.Add("info-box");
    }

    private InfoBoxType boxType;
    public InfoBoxType BoxType
    {
        get => this.boxType;
        // Removes the previous type's class before adding the new one, so the old class does not
        // linger; for Error the class is error.
        set
        {
            this.Classes.Remove(this.boxType.ToString().ToLowerInvariant());
            this.boxType = value;
            this.Classes.Add(this.boxType.ToString().ToLowerInvariant());
        }
    }

    public static InfoBox Warning(params object[] content) => new(content) { BoxType = InfoBoxType.Warning };
    public static InfoBox Error(params object[] content) => new(content) { BoxType = InfoBoxType.Error };
    public static InfoBox Success(params object[] content) => new(content) { BoxType = InfoBoxType.Success };
    public static InfoBox Info(params object[] content) => new(content) { BoxType = InfoBoxType.Info };
    public static InfoBox None(params object[] content) => new(content) { BoxType = InfoBoxType.None };
}
