/*
 * Renders a text input as a select2 tag box whose Value holds the chosen tags as a comma-separated
 * string. Tags is the list the client offers. When tag creation is off, entries in Value outside
 * that list are ignored. SelectedTags stores nothing itself: each read re-splits the owner's
 * Value, and each change rebuilds Value.
 */
using System.Collections;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

public class TagTextBox : AhTextInput, IMandatoryClientIdPolicyContainer
{
    private List<string> tags;

    public TagTextBox()
    {
        this.IsIdRequired = true;
        this.SelectedTags = new SelectedTagCollection(this);
    }
    public TagTextBox(IEnumerable<string> tags)
        : this()
    {
        this.Tags = tags;
    }
    public TagTextBox(IEnumerable<string> tags, IEnumerable<string> selectedTags)
        : this(tags)
    {
        // Duplicates are dropped case-insensitively, keeping the first spelling, e.g.
        // ["a","A","b"] gives "a,b".
        this.Value = string.Join(",", (selectedTags ?? []).Distinct(StringComparer.OrdinalIgnoreCase));
    }

    public bool AllowTagCreation { get; set; }
    public IEnumerable<string> Tags
    {
        // Never returns null; an unset or null list reads as empty.
        get => this.tags?.AsEnumerable() ?? [];
        set => this.tags = value?.ToList();
    }
    public SelectedTagCollection SelectedTags { get; }
    bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

    protected override IEnumerable<ClientResource> GetClientResources() => [TalroVelCR.select2];

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        IEnumerable<string> tags = this.Tags ?? [];
        // When any tag contains a space, only the comma separates tokens so such tags can be
        // entered; otherwise a space also ends a tag.
        string[] separators = tags.Any(t => t.Contains(' ')) ? [","] : [",", " "];

        base.WriteHtml(writer);

        object options;
        // Without creation the plugin is limited to the given data in multiple mode; with creation
        // the list is passed as tags, and new entries are allowed.
        if (!this.AllowTagCreation)
        {
            options = new
            {
                multiple = true,
                data = tags.Select(t => new { id = t, text = t }),
                tokenSeparators = separators,
                placeholder = this.Placeholder
            };
        }
        else
        {
            options = new
            {
                tags = tags,
                tokenSeparators = separators,
                placeholder = this.Placeholder
            };
        }

        ((ISimpleControl)new JQueryInvocation(this, "select2", options)).WriteHtml(writer);
    }

    public sealed class SelectedTagCollection : ICollection<string>
    {
        private readonly TagTextBox owner;

        internal SelectedTagCollection(TagTextBox owner)
        {
            this.owner = owner;
        }

        public int Count
        {
            // Recomputed from Value on every read.
            get { return this.Tags.Count(); }
        }

        bool ICollection<string>.IsReadOnly
        {
            get { return false; }
        }

        private IEnumerable<string> Tags
        {
            get
            {
                // Empty entries from doubled or trailing commas are dropped.
                var tags = (this.owner.Value ?? "")
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .AsEnumerable();

                // Without creation, entries not in Tags are hidden, compared case-insensitively,
                // e.g. Value "a,,B,x" with Tags ["a","b"] reads as "a","B".
                if (!this.owner.AllowTagCreation)
                    tags = tags.Intersect(this.owner.Tags ?? [], StringComparer.OrdinalIgnoreCase);

                return tags.Distinct(StringComparer.OrdinalIgnoreCase);
            }
        }

        public bool Add(string tag)
        {
            if (string.IsNullOrEmpty(tag))
                throw new ArgumentNullException(nameof(tag));

            // Membership is case-insensitive, so "Tag" is not added when "tag" is present.
            if (this.Contains(tag))
                return false;

            // Value is rebuilt from the current view plus the new tag, so entries the view hides,
            // such as duplicates or unknown tags, are removed from Value.
            this.owner.Value = string.Join(",", this.Concat([tag]));
            return true;
        }
        public void AddRange(IEnumerable<string> tags)
        {
            ArgumentNullException.ThrowIfNull(tags);

            foreach (string tag in tags)
                this.Add(tag);
        }
        void ICollection<string>.Add(string item)
        {
            this.Add(item);
        }

        public void Clear()
        {
            this.owner.Value = string.Empty;
        }

        public bool Contains(string tag)
        {
            return this.Tags.Any(s => string.Equals(s, tag, StringComparison.OrdinalIgnoreCase));
        }

        void ICollection<string>.CopyTo(string[] array, int arrayIndex)
        {
            // Copies a snapshot taken from the current Value.
            this.Tags.ToList().CopyTo(array, arrayIndex);
        }

        public bool Remove(string tag)
        {
            if (!this.Contains(tag))
                return false;

            // Except also drops duplicates and removes the tag in any letter case.
            this.owner.Value = string.Join(",", this.Except([tag], StringComparer.OrdinalIgnoreCase));
            return true;
        }

        IEnumerator<string> IEnumerable<string>.GetEnumerator()
        {
            return this.Tags.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Tags.GetEnumerator();
        }
    }
}
