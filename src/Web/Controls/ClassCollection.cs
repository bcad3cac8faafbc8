namespace Privobex.Web.Controls;

using System.Collections;
using System.Linq;

/// <summary>
/// Represents an ordered collection of case-sensitive, distinct class names.
/// </summary>
/// <remarks>
/// The `ClassCollection` class provides a collection of strings, each representing a unique class name. It ensures that all class names are distinct and rejects any names containing whitespace. This class is useful for managing sets of class names where uniqueness and formatting are enforced.
/// </remarks>
public sealed class ClassCollection : IReadOnlyList<string>, IList<string>
{
    /// <summary>
    /// Stays null until the first name is added; every member treats null as an empty collection,
    /// and slots at or past Count hold no meaningful names.
    /// </summary>
    private string[]? classes = null;

    bool ICollection<string>.IsReadOnly => false;

    /// <summary>
    /// Initializes a new, empty instance of the <see cref="ClassCollection"/> class.
    /// </summary>
    public ClassCollection()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClassCollection"/> class, containing the class names of a space-separated string.
    /// </summary>
    /// <remarks>
    /// The string is split on spaces; duplicate names are ignored.
    /// </remarks>
    public ClassCollection(string? classes)
    {
        // A null, empty or whitespace-only string leaves the collection empty, because Add returns
        // false for such input.
        this.Add(classes);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClassCollection"/> class, containing an enumeration of distinct, case-sensitive class names.
    /// </summary>
    /// <param name="classes">
    /// The collection of class names to be contained in this collection.
    /// </param>
    /// <remarks>
    /// The <see cref="ClassCollection.ClassCollection(IEnumerable&lt;string&gt;)"/> constructor initializes a collection of class names.
    /// Values containing spaces are split into separate names, and duplicate names are ignored.
    /// </remarks>
    public ClassCollection(IEnumerable<string> classes)
    {
        if (classes != null)
        {
            foreach (var c in classes)
                this.Add(c);
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClassCollection"/> class, containing an array of distinct, case-sensitive class names.
    /// </summary>
    /// <param name="classes">
    /// The collection of class names to be contained in this collection.
    /// </param>
    /// <remarks>
    /// The <see cref="ClassCollection.ClassCollection(string[])"/> constructor initializes a collection of class names.
    /// Values containing spaces are split into separate names, and duplicate names are ignored.
    /// </remarks>
    public ClassCollection(params string[] classes)
    {
        if (classes != null)
        {
            foreach (var c in classes)
                this.Add(c);
        }
    }

    /// <summary>
    /// Implicit cast from <see cref="ClassCollection"/> to <see cref="string"/>.
    /// </summary>
    /// <param name="c">
    /// The source (Involves casting from <see cref="ClassCollection"/> to <see cref="string"/>).
    /// </param>
    /// <returns>
    /// The result of the cast (Involves casting from <see cref="ClassCollection"/> to <see cref="string"/>).
    /// </returns>
    public static implicit operator string?(ClassCollection? c)
    {
        if (c == null)
            return null;

        return c.ToString();
    }
    /// <summary>
    /// Implicit cast from <see cref="string"/> to <see cref="ClassCollection"/>.
    /// </summary>
    /// <param name="s">
    /// The source (Involves casting from <see cref="string"/> to <see cref="ClassCollection"/>).
    /// </param>
    /// <returns>
    /// The result of the cast (Involves casting from <see cref="string"/> to <see cref="ClassCollection"/>).
    /// </returns>
    public static implicit operator ClassCollection(string? s) => new ClassCollection(s);

    /// <summary>
    /// Retrieves the element at the specified index.
    /// </summary>
    /// <param name="index">
    /// The zero-based index of the class name.
    /// </param>
    /// <returns>
    /// The class name at the specified index.
    /// </returns>
    public string this[int index]
    {
        get
        {
            if (index < 0 || index >= Count)
                throw new IndexOutOfRangeException();

            // The bounds check above keeps this inside the first Count slots, so the spare
            // capacity beyond Count is never exposed.
            return classes[index];
        }
    }

    string IList<string>.this[int index]
    {
        get => this[index];
        set
        {
            if (index < 0 || index >= Count)
                throw new IndexOutOfRangeException();

            ArgumentException.ThrowIfNullOrWhiteSpace(value);
            if (value.Contains(' '))
                throw new ArgumentException("Value cannot contain whitespace.");

            // Assigning the same name again is a no-op. Otherwise the old name is removed first,
            // so the insert cannot find it as a duplicate.
            if (classes[index] != value)
            {
                // If the new value already sits at another index, Insert removes that copy, so the
                // list stays distinct but may end up one shorter than before.
                this.RemoveAt(index);
                this.Insert(index, value);
            }
        }
    }

    /// <summary>
    /// Gets the number of elements contained in the <see cref="ClassCollection"/>.
    /// </summary>
    /// <value>
    /// The number of elements contained in this collection.
    /// </value>
    /// <remarks>
    /// `ClassCollection.Count` returns the <see cref="ClassCollection.Count"/>, or zero if the collection has not been initialized.
    /// The results will change if new <see cref="string"/> is added, or when one is removed.
    /// </remarks>
    public int Count { get; private set; }

    /// <summary>
    /// Adds one or more classes to the collection, separated by spaces.
    /// </summary>
    /// <param name="item">
    /// The name of the class to add.
    /// </param>
    /// <returns>
    /// <see langword="true"/> if the class was successfully added; otherwise, <see langword="false"/>.
    /// </returns>
    public bool Add(string? item)
    {
        if (string.IsNullOrWhiteSpace(item))
            return false;

        // A name with no space goes straight to AddSingle. Only space-separated input pays for the
        // split.
        if (!item.Contains(' '))
            return this.AddSingle(item);

        var modified = false;
        // Only the space character is a separator; the empty entries between repeated spaces are
        // dropped.
        string[] classes = item.Split(' ', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        foreach (string c in classes)
        {
            // Uses |= rather than ||, so every part is still added after the first success. The
            // result is true if any part was new.
            modified |= this.AddSingle(c);
        }

        return modified;
    }

    /// <summary>
    /// Adds multiple classes to the collection.
    /// </summary>
    /// <param name="items">The items to add.</param>
    /// <returns>A value indicating whether the collection was changed as a result of the operation.</returns>
    public bool AddRange(IEnumerable<string?>? items)
    {
        if (items == null)
            return false;

        bool modified = false;
        foreach (string? c in items)
        {
            // Unlike Add, AddRange does not split on spaces or reject null or blank items; each
            // item goes to AddSingle exactly as given.
            modified |= this.AddSingle(c);
        }

        return modified;
    }

    /// <summary>
    /// Removes all classes from the collection.
    /// </summary>
    public void Clear()
    {
        // The backing array is dropped rather than cleared, so the next add allocates a fresh
        // array of 8.
        this.classes = null;
        this.Count = 0;
    }

    /// <summary>
    /// Returns a value indicating whether the collection contains the specified item exactly.
    /// </summary>
    /// <param name="item">The item to check for.</param>
    /// <returns>A value indicating whether the item is contained by the collection.</returns>
    public bool Contains(string? item) => this.classes != null && Array.IndexOf(this.classes, item) >= 0;

    /// <summary>
    /// Removes the specified class from the list.
    /// </summary>
    /// <param name="item">The class name to remove</param>
    /// <returns><see langword="true"/> if the class was removed; otherwise, <see langword="false"/>.</returns>
    public bool Remove(string? item)
    {
        if (string.IsNullOrWhiteSpace(item))
            return false;

        var classes = this.classes;
        if (classes != null)
        {
            int index = Array.IndexOf(classes, item);
            if (index >= 0)
            {
                // Shifts the later names left by one to keep their order. The freed last slot is
                // nulled below so Contains and IndexOf do not match a removed name.
                for (int i = index; i < this.Count - 1; i++)
                {
                    classes[i] = classes[i + 1];
                }

                classes[this.Count - 1] = null!;
                this.Count--;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>An <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.</returns>
    public IEnumerator<string> GetEnumerator()
    {
        if (this.classes == null || this.Count == 0)
            return Enumerable.Empty<string>().GetEnumerator();

        // Take(Count) stops before the spare capacity. Items added or removed during enumeration
        // are not guarded against.
        return this.classes.Take(this.Count).GetEnumerator();
    }

    /// <summary>
    /// Searches for the specified element and returns the zero-based index of the first occurrence within the entire collection.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>The index of <paramref name="item"/>, or -1 if not found.</returns>
    public int IndexOf(string? item)
    {
        var classes = this.classes;
        if (classes == null)
            return -1;

        // Searches the whole backing array, not only the first Count slots. This relies on removed
        // slots being nulled.
        return Array.IndexOf(classes, item);
    }

    /// <summary>
    /// Inserts an item to the collection at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index at which the item will be inserted.</param>
    /// <param name="item">The item to be inserted into the collection.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is less than 0 or greater than <see cref="System.Collections.Generic.ICollection{T}.Count"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="item"/> is null or whitespace, or contains whitespace characters.</exception>
    public void Insert(int index, string? item)
    {
        if (index < 0 || index > this.Count)
            throw new ArgumentOutOfRangeException(nameof(index));

        ArgumentException.ThrowIfNullOrWhiteSpace(item);
        if (item.Contains(' '))
            throw new ArgumentException("Value cannot contain whitespace.");

        var classes = this.classes;
        if (classes != null)
        {
            int existing = Array.IndexOf(classes, item);
            // The name is already at the requested index, so nothing changes.
            if (existing == index)
                return;

            // Moving an existing name: once it is removed, Count drops by one, and a later index
            // drops with it, so the name lands before the one that was at that index.
            if (existing >= 0)
            {
                this.RemoveAt(existing);
                if (existing < index)
                    index--;
            }

            // Doubles the capacity when full. The local copy is refreshed because Array.Resize
            // replaces the array.
            if (this.Count >= classes.Length)
            {
                Array.Resize(ref this.classes, this.classes.Length * 2);
                classes = this.classes;
            }

            // Shifts names from the insertion point one slot right, working from the end so
            // nothing is overwritten.
            for (int i = this.Count; i > index; i--)
                classes[i] = classes[i - 1];

            classes[index] = item;
            this.Count++;
        }
        else
        {
            // First insert into an empty collection. The caller's index must have been 0, since
            // Count was 0.
            this.classes = new string[8];
            this.classes[0] = item;
            this.Count = 1;
        }
    }

    /// <summary>
    /// Removes the item at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index of the item to remove.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is less than 0 or greater than <see cref="System.Collections.Generic.ICollection{T}.Count"/>.</exception>
    public void RemoveAt(int index)
    {
        if (index < 0 || index >= this.Count)
            throw new ArgumentOutOfRangeException(nameof(index));

        var classes = this.classes!;
        for (int i = index; i < this.Count - 1; i++)
        {
            classes[i] = classes[i + 1];
        }

        classes[this.Count - 1] = null!;
        this.Count--;
    }

    /// <summary>
    /// Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        var classes = this.classes;
        if (classes == null)
            return string.Empty;

        // Joins only the first Count names with single spaces. For ["a","b"] this gives "a b".
        return string.Join(' ', classes, 0, this.Count);
    }

    void ICollection<string>.Add(string? item) => this.Add(item);
    /// <summary>
    /// Copies the first Count names, and nothing while the collection is empty.
    /// </summary>
    void ICollection<string>.CopyTo(string[] array, int arrayIndex)
    {
        if (this.classes != null)
            Array.Copy(this.classes, 0, array, arrayIndex, this.Count);
    }
    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

    private bool AddSingle(string? item)
    {
        if (this.classes == null)
            this.classes = new string[8];

        // The duplicate check is case-sensitive and exact. It does not split the value or check it
        // for spaces.
        if (Array.IndexOf(this.classes, item) >= 0)
            return false;

        // Doubling from 8 gives capacities of 8, 16, 32 and so on.
        if (this.Count >= this.classes.Length)
            Array.Resize(ref this.classes, this.classes.Length * 2);

        this.classes[Count++] = item!;
        return true;
    }
}
