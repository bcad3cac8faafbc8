namespace System.Web
{
    /// <summary>
    /// Holds the shim's <see cref="HttpContext"/> of the current request, per async flow.
    /// </summary>
    internal static class PrivobexHttpContext
    {
        private static readonly Threading.AsyncLocal<HttpContext> current = new();

        public static HttpContext Current
        {
            get => current.Value;
            set => current.Value = value;
        }
    }
}
