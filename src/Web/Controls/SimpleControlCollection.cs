/*
 * Holds an ordered, growable list of controls and keeps each SimplePageControl's Parent in step
 * with membership. Adding sets Parent to the owner and rejects a control that already has a
 * parent, while removing, clearing or replacing sets it back to null. Items live in an array that
 * starts with 8 slots and doubles as needed; only the first Count slots are live, and reads go
 * through ItemsSpan. NoControls is one shared instance over a zero-length array that refuses
 * additions.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Privobex.Web.Controls;

public class SimpleControlCollection : IList<ISimpleControl>, IReadOnlyList<ISimpleControl>
{
    public static readonly SimpleControlCollection NoControls = new Empty();

    private ISimpleControl[] items;
    private readonly SimplePageControl? owner;

    /// <summary>
    /// Gets the control whose children these are, if any.
    /// </summary>
    internal SimplePageControl? Owner => this.owner;

    /// <summary>
    /// Lets Empty start from a zero-length array with no owner.
    /// </summary>
    private SimpleControlCollection(ISimpleControl[] initialArray) => this.items = initialArray;

    public SimpleControlCollection(SimplePageControl owner) : this(new ISimpleControl[8])
    {
        this.owner = owner;
    }

    public ISimpleControl this[int index]
    {
        // Going through the span makes an index at or past Count throw, even where the array still
        // has a slot.
        get => this.ItemsSpan[index];
        set
        {
            ArgumentNullException.ThrowIfNull(value);

            Span<ISimpleControl> items = this.ItemsSpan;
            var existing = items[index];
            if (existing != value)
            {
                // OnAdd runs first, so a replacement that already has a parent throws before the
                // old control is detached, leaving the collection unchanged. Assigning the control
                // that is already there does nothing.
                this.OnAdd(value);
                OnRemove(existing);
                items[index] = value;
            }
        }
    }

    public int Count { get; private set; }

    private Span<ISimpleControl> ItemsSpan => this.items.AsSpan(0, this.Count);

    bool ICollection<ISimpleControl>.IsReadOnly => false;

    public void Add(ISimpleControl control)
    {
        ArgumentNullException.ThrowIfNull(control);

        // Checking before storing means a rejected control is never added.
        this.OnAdd(control);
        this.EnsureCapacity(this.Count + 1);
        this.items[this.Count++] = control;
    }

    public void Clear()
    {
        // Parents are reset before the slots are nulled, so no removed control still points at
        // this owner.
        foreach (var item in this.ItemsSpan)
            OnRemove(item);

        this.ItemsSpan.Clear();
        this.Count = 0;
    }

    public bool Contains(ISimpleControl item) => this.IndexOf(item) >= 0;

    void ICollection<ISimpleControl>.CopyTo(ISimpleControl[] array, int arrayIndex) => this.ItemsSpan.CopyTo(array.AsSpan(arrayIndex));

    public Enumerator GetEnumerator() => new(this);

    IEnumerator<ISimpleControl> IEnumerable<ISimpleControl>.GetEnumerator() => this.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

    public int IndexOf(ISimpleControl item)
    {
        var span = this.ItemsSpan;
        for (int index = 0; index < span.Length; index++)
        {
            // Matches by reference.
            if (span[index] == item)
                return index;
        }
        return -1;
    }

    public void Insert(int index, ISimpleControl item)
    {
        ArgumentNullException.ThrowIfNull(item);
        this.OnAdd(item);
        this.EnsureCapacity(this.Count + 1);

        // Shifts from the end so each slot is copied before it is overwritten; with Count 3 and
        // index 1, slots 2 and 1 move to 3 and 2.
        for (int i = this.Count - 1; i >= index; i--)
            this.items[i + 1] = this.items[i];

        this.items[index] = item;
        this.Count++;
    }

    public bool Remove(ISimpleControl item)
    {
        int index = this.IndexOf(item);
        if (index >= 0)
        {
            this.RemoveAt(index);
            return true;
        }
        return false;
    }

    public void RemoveAt(int index)
    {
        var item = this.items[index];
        for (int i = index; i < this.Count - 1; i++)
            this.items[i] = this.items[i + 1];

        // Nulling the old last slot drops the collection's reference to the removed control.
        this.items[this.Count - 1] = null!;
        this.Count--;
        OnRemove(item);
    }

    /// <summary>
    /// Only SimplePageControl items get a Parent, so such a control can sit in just one collection
    /// at a time, while others such as LiteralHtml can be added to several.
    /// </summary>
    private protected virtual void OnAdd(ISimpleControl item)
    {
        if (item is SimplePageControl page)
        {
            if (page.Parent != null)
                ThrowParentAlreadySetException(page);

            page.Parent = this.owner;
        }
    }

    [DoesNotReturn]
    private static void ThrowParentAlreadySetException(SimplePageControl control)
    {
        throw new InvalidOperationException($"Control <{control.GetType().Name}> already has a parent control <{control.Parent!.GetType().Name}>.");
    }

    private void EnsureCapacity(int capacity)
    {
        // Grows to twice the length, or to the needed capacity if that is larger; the ninth add
        // turns 8 slots into 16.
        if (this.items.Length < capacity)
            Array.Resize(ref this.items, Math.Max(this.items.Length * 2, capacity));
    }

    private static void OnRemove(ISimpleControl item)
    {
        if (item is SimplePageControl page)
        {
            page.Parent = null;
        }
    }

    /// <summary>
    /// MoveNext re-reads the live span at each step, so changes made during a loop are seen rather
    /// than reported; Reset is not supported.
    /// </summary>
    public struct Enumerator : IEnumerator<ISimpleControl>
    {
        private readonly SimpleControlCollection controls;
        private int index;
        private ISimpleControl? current;

        internal Enumerator(SimpleControlCollection controls)
        {
            this.controls = controls;
            this.index = 0;
            this.current = null;
        }

        public readonly ISimpleControl Current => this.current!;
        readonly object IEnumerator.Current => this.Current;

        public readonly void Dispose()
        {
        }

        public bool MoveNext()
        {
            var span = this.controls.ItemsSpan;
            if (this.index < span.Length)
            {
                this.current = span[this.index++];
                return true;
            }
            else
            {
                return false;
            }
        }

        void IEnumerator.Reset() => throw new NotSupportedException();
    }

    /// <summary>
    /// Re-implementing ICollection lets IsReadOnly report true for this instance alone.
    /// </summary>
    private sealed class Empty : SimpleControlCollection, ICollection<ISimpleControl>
    {
        public Empty() : base(Array.Empty<ISimpleControl>())
        {
        }

        bool ICollection<ISimpleControl>.IsReadOnly => true;

        private protected override void OnAdd(ISimpleControl item) => throw new NotSupportedException("Cannot add controls to this collection.");
    }
}
