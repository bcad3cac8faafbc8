/*
 * Base node of a server-side control tree. Each control gets its child collection at construction
 * from the overridable CreateControlCollection. InitializeAsync and BeforeWriteHtmlAsync recurse
 * into child SimplePageControl instances in order, awaiting each one before the next. WriteHtml
 * writes every child when visible, and GetClientResourcesInternal yields a control's own resources
 * followed by those of its visible descendants. A control is either a root tied directly to a page
 * or a child that takes its Page from its parent; a root cannot be given a parent. TypedAccessor
 * gives a typed list view over a child collection.
 */
using System.CodeDom.Compiler;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Privobex.Web.ClientResources;
using Privobex.Web.PageFree;

namespace Privobex.Web.Controls;

public class SimplePageControl : ISimpleControl
{
    private SimplePageBase? rootPage;
    private SimplePageControl? parentControl;

    public bool Visible { get; set; } = true;

    public SimplePageControl()
    {
        // A virtual call in the constructor runs a derived override before the derived constructor
        // body, so overrides must not rely on derived fields.
        this.Controls = this.CreateControlCollection();
    }
    public SimplePageControl(object content)
        : this()
    {
        AhControls.Add(this.Controls, content);
    }
    public SimplePageControl(params object[] content)
        : this()
    {
        AhControls.Add(this.Controls, content);
    }
    public SimplePageControl(params ReadOnlySpan<object> content)
        : this()
    {
        AhControls.Add(this.Controls, content);
    }

    public SimpleControlCollection Controls { get; }
    public SimplePageBase? Page
    {
        // Page resolves up the parent chain: a grandchild returns its grandparent's rootPage, and
        // a parent's page wins over the control's own.
        get => this.parentControl?.Page ?? this.rootPage;
        internal set => this.rootPage = value;
    }
    public SimplePageControl? Parent
    {
        get => this.parentControl;
        internal set
        {
            // A control that has a root page cannot take any parent, even null.
            if (this.rootPage != null)
                this.ThrowRootPageException();

            this.parentControl = value;
        }
    }


    protected internal virtual async Task InitializeAsync()
    {
        foreach (var child in this.Controls)
        {
            if (child is SimplePageControl childPage)
                await childPage.InitializeAsync().ConfigureAwait(false);
        }
    }

    protected virtual IEnumerable<ClientResource> GetClientResources() => Enumerable.Empty<ClientResource>();
    protected virtual SimpleControlCollection CreateControlCollection() => new(this);

    internal IEnumerable<ClientResource> GetClientResourcesInternal()
    {
        // A hidden control contributes no resources, and neither do any of its children.
        if (!this.Visible)
            return Enumerable.Empty<ClientResource>();

        // An override that returns null is treated as having no resources.
        var myResources = this.GetClientResources() ?? Enumerable.Empty<ClientResource>();
        if (this.Controls.Count == 0)
            return myResources;

        // The iterator is lazy, so Visible and the child lists are read when the result is
        // enumerated. Duplicate resources are not removed here.
        return EnumerateControlResources(myResources, this.Controls);
    }
    internal static IEnumerable<ClientResource> EnumerateControlResources(IEnumerable<ClientResource> myResources, SimpleControlCollection controls)
    {
        foreach (var resource in myResources)
            yield return resource;

        foreach (var control in controls)
        {
            // Children that are not SimplePageControl instances contribute no resources.
            if (control is SimplePageControl child)
            {
                foreach (var resource in child.GetClientResourcesInternal())
                    yield return resource;
            }
        }
    }

    protected internal virtual async Task BeforeWriteHtmlAsync()
    {
        foreach (var child in this.Controls)
        {
            if (child is SimplePageControl childPage)
                await childPage.BeforeWriteHtmlAsync().ConfigureAwait(false);
        }
    }

    protected virtual void WriteHtml(SlimHtmlTextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer, nameof(writer));

        if (this.Visible)
        {
            // Unlike the resource walk, every ISimpleControl child is written, not only
            // SimplePageControl ones.
            foreach (var child in this.Controls)
                child.WriteHtml(writer);
        }
    }
    /// <summary>
    /// Interface callers go through WriteHtmlInternal, which subclasses in this assembly can
    /// override. ToString calls WriteHtml directly and so skips that hook.
    /// </summary>
    void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer) => this.WriteHtmlInternal(writer);
    private protected virtual void WriteHtmlInternal(SlimHtmlTextWriter writer) => this.WriteHtml(writer);

    public override string ToString() => this.ToString(false);
    public string ToString(bool disableFormatting)
    {
        using (var sw = new StringWriter())
        {
            using (var writer = new SlimHtmlTextWriter(sw) { DisableFormatting = disableFormatting })
            {
                this.WriteHtml(writer);
            }

            return sw.ToString();
        }
    }

    [DoesNotReturn]
    private void ThrowRootPageException()
    {
        // The message names the runtime type, to show which root control was misplaced.
        throw new InvalidOperationException("This control <" + this.GetType().Name + "> is a root page control, and cannot be added to a control collection.");
    }

#pragma warning disable IDE1006 // Naming Styles
    /// <summary>Typed view over an <see cref="SimpleControlCollection"/>, exposing <c>IList&lt;TControl&gt;</c> and <c>IReadOnlyList&lt;TControl&gt;</c>.</summary>
    public readonly struct TypedAccessor<TControl>(SimpleControlCollection controls) : IList<TControl>, IReadOnlyList<TControl> where TControl : ISimpleControl
    {
#pragma warning restore IDE1006 // Naming Styles
        private readonly SimpleControlCollection controls = controls;

        public TControl this[int index]
        {
            // Throws InvalidCastException if the item at that index is not a TControl.
            get => (TControl)this.controls[index];
            set => this.controls[index] = value;
        }

        public int Count => this.controls.Count;
        bool ICollection<TControl>.IsReadOnly => false;

        public void Add(TControl item) => this.controls.Add(item);

        /// <summary>Adds each non-null value in <paramref name="items"/> to the collection.</summary>
        public void AddRange(IEnumerable<TControl> items)
        {
            foreach (var item in items)
            {
                // Null entries are skipped rather than added to the collection.
                if (item is not null)
                    this.Add(item);
            }
        }

        public void Clear() => this.controls.Clear();
        public bool Contains(TControl item) => this.controls.Contains(item);
        public int IndexOf(TControl item) => this.controls.IndexOf(item);
        public void Insert(int index, TControl item) => this.controls.Insert(index, item);
        public bool Remove(TControl item) => this.controls.Remove(item);
        public void RemoveAt(int index) => this.controls.RemoveAt(index);

        /// <summary>
        /// The cast is lazy, so enumeration throws on the first item that is not a TControl.
        /// </summary>
        public IEnumerator<TControl> GetEnumerator() => this.controls.Cast<TControl>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        void ICollection<TControl>.CopyTo(TControl[] array, int arrayIndex)
        {
            // Copies Count items starting at arrayIndex; an array that is too short throws
            // IndexOutOfRangeException after the earlier items have been copied.
            for (int i = 0; i < this.controls.Count; i++)
                array[arrayIndex + i] = (TControl)this.controls[i];
        }
    }
}
