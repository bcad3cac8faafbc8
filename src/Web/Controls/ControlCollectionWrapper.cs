using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

#nullable disable
namespace Privobex.Web.Controls
{
  /// <summary>
  /// Typed view over a parent's Controls collection; enumeration and Count skip children that are
  /// not TControl.
  /// </summary>
  [Undisclosed]
  public sealed class ControlCollectionWrapper<TControl> : ICollection<TControl>, IEnumerable<TControl>, IEnumerable where TControl : Control
  {
    private Control parent;

    private ControlCollection ParentControls => this.parent.Controls;

    public ControlCollectionWrapper(Control parent) => this.parent = parent;

    public int Count => Enumerable.Count<TControl>(Enumerable.OfType<TControl>((IEnumerable) this.ParentControls));

    public bool IsReadOnly => this.ParentControls.IsReadOnly;

    /// <summary>
    /// Indexes into the whole collection, so an index may land on a non-TControl child and return
    /// null.
    /// </summary>
    public TControl this[int index] => this.ParentControls[index] as TControl;

    public void Add(TControl item) => this.ParentControls.Add((Control) item);

    public void AddRange(IEnumerable<TControl> items)
    {
      this.ParentControls.AddRange((IEnumerable<Control>) items);
    }

    public void Clear() => this.ParentControls.Clear();

    public bool Contains(TControl item) => this.ParentControls.Contains((Control) item);

    /// <summary>
    /// Copies only the TControl children, as many as Count gives.
    /// </summary>
    public void CopyTo(TControl[] array, int arrayIndex) => Enumerable.ToArray<TControl>(Enumerable.OfType<TControl>((IEnumerable) this.ParentControls)).CopyTo(array, arrayIndex);

    public IEnumerator<TControl> GetEnumerator()
    {
      return Enumerable.OfType<TControl>((IEnumerable) this.ParentControls).GetEnumerator();
    }

    /// <summary>
    /// Checks Contains first so the bool result reports whether the item was actually present.
    /// </summary>
    public bool Remove(TControl item)
    {
      bool flag = this.Contains(item);
      if (flag)
        this.ParentControls.Remove((Control) item);
      return flag;
    }

    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

    public int IndexOf(TControl item) => this.ParentControls.IndexOf((Control) item);

    /// <summary>
    /// Positions refer to the underlying collection, which includes children of other types.
    /// </summary>
    public void Insert(int index, TControl item) => this.ParentControls.AddAt(index, (Control) item);

    public void RemoveAt(int index) => this.ParentControls.RemoveAt(index);
  }
}
