namespace Privobex.Web.Controls;

/// <summary>
/// A control that receives the values posted under its <see cref="Key"/>.
/// </summary>
public interface ISimplePostControl
{
    string Key { get; set; }
    void SetValues(string[] values);
}
