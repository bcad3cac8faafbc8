namespace Privobex.Web.Handlers.Api
{
    /// <summary>
    /// Represents return types for <see cref="DataMethod"/>s.
    /// </summary>
    internal enum NativeApiMethodReturnType
    {
        /// <summary>
        /// Void must stay first, because it is the default value of this enum.
        /// </summary>
        Void,
        Row,
        Table,
        Set,
        OutParameter
    }
}
