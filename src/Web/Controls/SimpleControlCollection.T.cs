namespace Privobex.Web.Controls;

using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Represents a collection of simple controls.
/// </summary>
/// <typeparam name="TControl">The type of the simple control.</typeparam>
public class SimpleControlCollection<TControl> : SimpleControlCollection where TControl : ISimpleControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SimpleControlCollection{TControl}"/> class.
    /// </summary>
    /// <param name="owner">The owner of the collection.</param>
    public SimpleControlCollection(SimplePageControl owner) : base(owner) { }

    private protected override void OnAdd(ISimpleControl item)
    {
        // Checks the type before base.OnAdd, so a control of the wrong type is never given this
        // owner as parent.
        if (item is not TControl)
            ThrowInvalidType(item);

        base.OnAdd(item);
    }

    [DoesNotReturn]
    private static void ThrowInvalidType(ISimpleControl item)
    {
        throw new ArgumentException($"Cannot add {item.GetType().Name}; expected {typeof(TControl).Name}.");
    }
}
