/*
 * Names the elements to re-render in a partial update, flags each one as needing an ID, and
 * exposes their IDs as a list or as a script object.
 */
namespace Privobex.Web.Controls;

public readonly struct PartialRenderDirective
{
    private readonly Element[] targets;

    /// <summary>
    /// False for default(PartialRenderDirective), whose array is null, because the lifted
    /// comparison null &gt; 0 is false.
    /// </summary>
    public bool HasTargets => this.targets?.Length > 0;

    private PartialRenderDirective(Element target)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        target.IsIdRequired = true;
        this.targets = [target];
    }
    public PartialRenderDirective(params Element[] targets)
    {
        if (targets == null)
            throw new ArgumentNullException(nameof(targets));
        if (targets.Length == 0)
            throw new ArgumentException(nameof(targets));
        foreach (var t in targets)
            t.IsIdRequired = true;

        this.targets = targets;
    }

    /// <summary>
    /// Implicit conversions let a single Element or an Element[] be assigned directly, for example
    /// to ModalHyperLink.UpdateOnClose.
    /// </summary>
    public static implicit operator PartialRenderDirective(Element target) => new(target);
    public static implicit operator PartialRenderDirective(Element[] targets) => new(targets);

    internal object ToJsObject()
    {
        if (!this.HasTargets)
            return null;

        // An anonymous object whose targets member holds the ID list, ready for serialization.
        return new { targets = this.GetTargetIds() };
    }

    public IEnumerable<string> GetTargetIds()
    {
        if (!this.HasTargets)
            yield break;

        foreach (var el in this.targets)
        {
            // Blank IDs are skipped, so the list can be shorter than the target array.
            if (!string.IsNullOrWhiteSpace(el.ID))
                yield return el.ID;
        }
    }
}
