/*
 * Presents a parent control's children as a typed collection. Reads such as Count, CopyTo and
 * enumeration see only children of type TControl, while adds, removals and clears act on the
 * parent's full Controls collection. Nothing is cached, so every call reflects the parent's
 * current children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

#nullable disable
namespace Privobex.Web.Controls
{
  [Undisclosed]
  public sealed class ControlCollectionWrapper<TControl> : ICollection<TControl>, IEnumerable<TControl>, IEnumerable where TControl : Control
  {
    private Control parent;

    private ControlCollection ParentControls => this.parent.Controls;

    public ControlCollectionWrapper(Control parent) => this.parent = parent;

    /// <summary>
    /// Walks the whole child list on every call and skips children of other types.
    /// </summary>
    public int Count => this.ParentControls.OfType<TControl>().Count();

    public bool IsReadOnly => this.ParentControls.IsReadOnly;

    public TControl this[int index] => this.ParentControls[index] as TControl;

    public void Add(TControl item) => this.ParentControls.Add(item);

    public void AddRange(IEnumerable<TControl> items)
    {
      this.ParentControls.AddRange(items);
    }

    /// <summary>
    /// Removes every child of the parent, including children that are not TControl.
    /// </summary>
    public void Clear() => this.ParentControls.Clear();

    public bool Contains(TControl item) => this.ParentControls.Contains(item);

    /// <summary>
    /// Copies only the TControl children, as many as Count gives.
    /// </summary>
    public void CopyTo(TControl[] array, int arrayIndex) => this.ParentControls.OfType<TControl>().ToArray().CopyTo(array, arrayIndex);

    public IEnumerator<TControl> GetEnumerator()
    {
      return this.ParentControls.OfType<TControl>().GetEnumerator();
    }

    /// <summary>
    /// Returns false, and leaves the collection unchanged, when the item is not a child.
    /// </summary>
    public bool Remove(TControl item)
    {
      bool contained = this.Contains(item);
      if (contained)
        this.ParentControls.Remove(item);
      return contained;
    }

    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

    public int IndexOf(TControl item) => this.ParentControls.IndexOf(item);

    public void Insert(int index, TControl item) => this.ParentControls.AddAt(index, item);

    public void RemoveAt(int index) => this.ParentControls.RemoveAt(index);
  }
}
