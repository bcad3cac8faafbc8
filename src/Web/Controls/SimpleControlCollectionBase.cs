/*
 * Holds a control's children and keeps each SimplePageControl's Parent in step with membership.
 * Adding, inserting or setting a control makes the owner its parent, and removing, clearing or
 * replacing sets the parent back to null. These methods reject a page control that already has a
 * parent. Controls that are not SimplePageControl are stored without any parent tracking. In a
 * read-only collection every mutating member throws, while reads and enumeration still work. The
 * public Add overloads take arbitrary content and hand it to AhControls.
 */
using System;
using System.Collections.Generic;

namespace Privobex.Web.Controls
{
    public class SimpleControlCollectionBase<TControl> : IList<TControl>, IReadOnlyList<TControl> where TControl : ISimpleControl
    {
        /// <summary>
        /// The backing list; indexing, ordering and range errors all come from List&lt;T&gt;.
        /// </summary>
        private readonly List<TControl> controls = new List<TControl>();
        private readonly bool isReadOnly;
        /// <summary>
        /// Becomes the Parent of every SimplePageControl placed in the collection through these
        /// methods.
        /// </summary>
        private readonly SimplePageControl owner;

        internal SimpleControlCollectionBase(SimplePageControl owner, bool isReadOnly)
        {
            this.owner = owner;
            this.isReadOnly = isReadOnly;
        }

        public TControl this[int index]
        {
            get
            {
                return this.controls[index];
            }
            // Like Add and Insert, this setter checks and sets the new control's parent, and it
            // clears the Parent of the control it replaces.
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                this.ValidateNotReadOnly();

                var existing = this.controls[index];
                // Compared by reference, so assigning the instance already at this index does
                // nothing; otherwise it would fail the already-has-a-parent check, since its
                // Parent is this owner.
                if ((object)existing != (object)value)
                {
                    if (value is SimplePageControl spc)
                    {
                        if (spc.Parent != null)
                            throw new InvalidOperationException($"Control <{value.GetType().Name}> already has a parent control <{spc.Parent.GetType().Name}>.");

                        spc.Parent = this.owner;
                    }

                    // The replaced control is detached only after the new one has passed the
                    // parent check, so a rejected assignment leaves both unchanged.
                    if (existing is SimplePageControl replaced)
                        replaced.Parent = null;

                    this.controls[index] = value;
                }
            }
        }

        public int Count => this.controls.Count;
        bool ICollection<TControl>.IsReadOnly => this.isReadOnly;

        /// <summary>
        /// Only this explicit interface Add reaches AddInternal directly; callers holding the class
        /// type use the object-content overloads below.
        /// </summary>
        void ICollection<TControl>.Add(TControl control) => this.AddInternal(control);
        public void Add(object content) => AhControls.Add(this, content);
        public void Add(object content, params object[] additionalContent) => AhControls.Add(this, content, additionalContent);
        public void AddLiteral(string literalText, bool writeEncoded) => AhControls.AddLiteral(this, literalText, writeEncoded);
        public void AddRange(IEnumerable<TControl> items) => AhControls.AddRange(this, items);
        private void AddInternal(TControl control)
        {
            if (control == null)
                throw new ArgumentNullException(nameof(control));

            this.ValidateNotReadOnly();

            if (control is SimplePageControl spc)
            {
                if (spc.Parent != null)
                    throw new InvalidOperationException($"Control <{control.GetType().Name}> already has a parent control <{spc.Parent.GetType().Name}>.");

                spc.Parent = this.owner;
            }

            this.controls.Add(control);
        }
        /// <summary>
        /// Every tracked child's Parent is cleared before the list is emptied, so each child can
        /// then be added to another collection.
        /// </summary>
        public void Clear()
        {
            this.ValidateNotReadOnly();

            foreach (var control in this.controls)
            {
                if (control is SimplePageControl spc)
                    spc.Parent = null;
            }

            this.controls.Clear();
        }
        /// <summary>
        /// Uses the default equality of TControl, as does IndexOf.
        /// </summary>
        public bool Contains(TControl item) => this.controls.Contains(item);
        /// <summary>
        /// Returns the result of List.Remove, which is false when the control was not in the list.
        /// </summary>
        public bool Remove(TControl control)
        {
            this.ValidateNotReadOnly();

            if (control is SimplePageControl spc)
                spc.Parent = null;

            return this.controls.Remove(control);
        }

        public int IndexOf(TControl item) => this.controls.IndexOf(item);
        public void Insert(int index, TControl control)
        {
            if (control == null)
                throw new ArgumentNullException(nameof(control));

            this.ValidateNotReadOnly();

            // Same single-parent rule as AddInternal; an out-of-range index throws only after
            // Parent has already been set.
            if (control is SimplePageControl spc)
            {
                if (spc.Parent != null)
                    throw new InvalidOperationException($"Control <{control.GetType().Name}> already has a parent control <{spc.Parent.GetType().Name}>.");

                spc.Parent = this.owner;
            }

            this.controls.Insert(index, control);
        }

        /// <summary>
        /// An out-of-range index throws from the list indexer before any Parent or list change.
        /// </summary>
        public void RemoveAt(int index)
        {
            this.ValidateNotReadOnly();

            if (this.controls[index] is SimplePageControl spc)
                spc.Parent = null;

            this.controls.RemoveAt(index);
        }
        public IEnumerator<TControl> GetEnumerator() => this.controls.GetEnumerator();
        void ICollection<TControl>.CopyTo(TControl[] array, int arrayIndex) => this.controls.CopyTo(array, arrayIndex);
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();

        /// <summary>
        /// Every mutating member calls this before touching any Parent, so a read-only collection
        /// is never partly changed.
        /// </summary>
        private void ValidateNotReadOnly()
        {
            if (this.isReadOnly)
                throw new InvalidOperationException("Control collection is read-only and cannot have controls added. This can happen if you try to add " +
                    "controls to an element (such as an Img) that does not support child controls.");
        }
    }
}
