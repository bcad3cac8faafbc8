namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Indicates that a struct is readonly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
