/*
 * Defines equality for ExtensionComponent values by their ComponentTypeName under ordinal
 * comparison, exposed through the shared ComponentTypeNameOrdinal instance. Subclasses supply both
 * halves of IEqualityComparer.
 */
namespace Privobex.Extensibility;

public abstract class ExtensionComponentComparer : IEqualityComparer<ExtensionComponent>
{
    private sealed class ComponentTypeNameOrdinalComparer : ExtensionComponentComparer
    {
        public override bool Equals(ExtensionComponent x, ExtensionComponent y) => InternalEquals(x, y);
        /// <summary>
        /// The string's default hash is ordinal, so it matches the ordinal Equals below.
        /// </summary>
        public override int GetHashCode(ExtensionComponent obj) => obj.ComponentTypeName.GetHashCode();

        private static bool InternalEquals(ExtensionComponent x, ExtensionComponent y)
        {
            if (x == y)
                return true;
            // After the == check, exactly one null side means unequal.
            if (x is null || y is null)
                return false;

            return string.Equals(x.ComponentTypeName, y.ComponentTypeName, StringComparison.Ordinal);
        }
    }

    public static readonly IEqualityComparer<ExtensionComponent> ComponentTypeNameOrdinal = new ComponentTypeNameOrdinalComparer();

    public abstract bool Equals(ExtensionComponent x, ExtensionComponent y);

    public abstract int GetHashCode(ExtensionComponent obj);
}
