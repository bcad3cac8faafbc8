namespace System.Web.UI
{
    /// <summary>
    /// Reads and writes the attributes of a control.
    /// </summary>
    public interface IAttributeAccessor
    {
        string GetAttribute(string key);
        void SetAttribute(string key, string value);
    }
}
