/*
 * Stores an element's attributes as an ordered, case-insensitive string dictionary backed by two
 * parallel arrays. The arrays are allocated lazily, and entries stay in insertion order. A null
 * value is never stored: AddValue drops it, and writing null through the indexer removes the key.
 * Keys and Values return lightweight struct views over the backing arrays. The enumerator walks
 * the live arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.Web.Controls
{
    public sealed class AttributeCollection : IDictionary<string, string>, IReadOnlyDictionary<string, string>
    {
        /// <summary>
        /// Parallel arrays: keys[i] pairs with values[i], only the first Count slots are live, and
        /// both stay null until the first add.
        /// </summary>
        private string[] keys;
        private string[] values;

        public AttributeCollection()
        {
        }

        /// <summary>
        /// Reading a missing key gives null rather than throwing. Writing null removes an existing
        /// key and does nothing for a missing one, because AddValue drops null values. Writing any
        /// other value replaces the existing value or adds a new entry.
        /// </summary>
        public string this[string key]
        {
            get
            {
                var index = this.FindKeyIndex(key);
                if (index < 0)
                    return null;
                else
                    return this.values[index];
            }
            set
            {
                var index = this.FindKeyIndex(key);
                if (index < 0)
                {
                    this.AddValue(key, value);
                }
                else
                {
                    if (value == null)
                        this.RemoveAt(index);
                    else
                        this.values[index] = value;
                }
            }
        }
        public int Count { get; private set; }
        /// <summary>
        /// Each view holds the backing array and the Count as they were when the property was read.
        /// An add that resizes replaces the arrays, so take a new view after changing the
        /// collection.
        /// </summary>
        public KeyValueCollection Keys => new(this.keys, this.Count);
        public KeyValueCollection Values => new(this.values, this.Count);

        bool ICollection<KeyValuePair<string, string>>.IsReadOnly => false;
        IEnumerable<string> IReadOnlyDictionary<string, string>.Keys => this.Keys;
        ICollection<string> IDictionary<string, string>.Keys => this.Keys;
        IEnumerable<string> IReadOnlyDictionary<string, string>.Values => this.Values;
        ICollection<string> IDictionary<string, string>.Values => this.Values;

        /// <summary>
        /// Throws for a blank key or for a key already present under any casing, for example adding
        /// "Class" after "class". A null value is silently not stored.
        /// </summary>
        public void Add(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
            var index = this.FindKeyIndex(key);
            if (index >= 0)
                throw new InvalidOperationException("Attribute \"" + key + "\" was already added.");
            this.AddValue(key, value);
        }
        /// <summary>
        /// Drops both arrays, so the next add allocates eight fresh slots.
        /// </summary>
        public void Clear()
        {
            this.keys = null;
            this.values = null;
            this.Count = 0;
        }
        public bool ContainsKey(string key)
        {
            if (this.keys == null)
                return false;
            var index = this.FindKeyIndex(key);
            return index >= 0;
        }
        public bool Remove(string key)
        {
            if (this.keys != null)
            {
                var index = this.FindKeyIndex(key);
                if (index >= 0)
                {
                    this.RemoveAt(index);
                    return true;
                }
            }
            return false;
        }
        public bool TryGetValue(string key, out string value)
        {
            var index = this.FindKeyIndex(key);
            if (index >= 0)
            {
                value = this.values[index];
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }
        public Enumerator GetEnumerator() => new(this);

        /// <summary>
        /// Shifts later entries left and nulls the freed last slot. Example: keys [a, b, c],
        /// removing index 0 leaves Count 2 and [b, c, null].
        /// </summary>
        private void RemoveAt(int index)
        {
            this.Count--;

            for (int i = index; i < this.Count; ++i)
            {
                this.keys[i] = this.keys[i + 1];
                this.values[i] = this.values[i + 1];
            }

            this.keys[this.Count] = null;
            this.values[this.Count] = null;
        }
        /// <summary>
        /// Linear, case-insensitive scan over the live entries; returns -1 when the key is absent
        /// or nothing has been allocated yet.
        /// </summary>
        private int FindKeyIndex(string key)
        {
            if (this.keys != null)
            {
                for (int i = 0; i < this.Count; ++i)
                {
                    if (string.Equals(key, this.keys[i], System.StringComparison.OrdinalIgnoreCase))
                        return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Capacity starts at eight and doubles when full, so the ninth attribute grows both arrays
        /// to sixteen. New entries go at the end, which keeps insertion order.
        /// </summary>
        private void AddValue(string key, string value)
        {
            if (value == null)
                return;
            if (this.keys == null)
            {
                this.keys = new string[8];
                this.values = new string[8];
            }
            else if (this.keys.Length <= this.Count)
            {
                System.Array.Resize(ref this.keys, this.keys.Length * 2);
                System.Array.Resize(ref this.values, this.values.Length * 2);
            }

            this.keys[this.Count] = key;
            this.values[this.Count] = value ?? string.Empty;
            this.Count++;
        }

        void ICollection<KeyValuePair<string, string>>.Add(KeyValuePair<string, string> item)
        {
            this.Add(item.Key, item.Value);
        }
        /// <summary>
        /// Matches by key alone and does not compare the pair's value; Remove below likewise
        /// removes by key.
        /// </summary>
        bool ICollection<KeyValuePair<string, string>>.Contains(KeyValuePair<string, string> item)
        {
            return this.ContainsKey(item.Key);
        }
        void ICollection<KeyValuePair<string, string>>.CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            // Copies through the enumerator, so pairs land in insertion order.
            var list = this.ToList();
            list.CopyTo(array, arrayIndex);
        }
        bool ICollection<KeyValuePair<string, string>>.Remove(KeyValuePair<string, string> item)
        {
            return this.Remove(item.Key);
        }
        IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Reads the live arrays and Count on each step, so changes made while enumerating shift
        /// what it visits. Reading Current before MoveNext throws, because the index starts at -1.
        /// </summary>
        public struct Enumerator : IEnumerator<KeyValuePair<string, string>>
        {
            private readonly AttributeCollection instance;
            private int index;

            internal Enumerator(AttributeCollection instance)
            {
                this.instance = instance;
                this.index = -1;
            }

            public readonly KeyValuePair<string, string> Current => new(this.instance.keys[this.index], this.instance.values[this.index]);
            readonly object IEnumerator.Current => this.Current;

            public void Dispose()
            {
            }
            public bool MoveNext()
            {
                // With Count 0 the bound is -1, so an empty or never-allocated collection ends at
                // once without touching the arrays.
                if (this.index < this.instance.Count - 1)
                {
                    this.index++;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Read-only view over one of the arrays; the mutating ICollection members throw
        /// NotSupportedException.
        /// </summary>
        public readonly struct KeyValueCollection : ICollection<string>
        {
            private readonly string[] array;

            internal KeyValueCollection(string[] array, int count)
            {
                this.array = array;
                this.Count = count;
            }

            public int Count { get; }
            bool ICollection<string>.IsReadOnly => true;

            /// <summary>
            /// Compares ignoring case and returns false when the collection has never allocated.
            /// </summary>
            public bool Contains(string item)
            {
                if (this.array == null)
                {
                    return false;
                }

                for (int i = 0; i < this.array.Length; i++)
                {
                    if (string.Equals(this.array[i], item, StringComparison.OrdinalIgnoreCase))
                        return true;
                }

                return false;
            }

            public IEnumerator<string> GetEnumerator()
            {
                for (int i = 0; i < this.Count; i++)
                    yield return this.array[i];
            }
            void ICollection<string>.Add(string item) => throw new NotSupportedException();
            void ICollection<string>.Clear() => throw new NotSupportedException();
            void ICollection<string>.CopyTo(string[] array, int arrayIndex)
            {
                if (this.array != null && this.Count > 0)
                    System.Array.Copy(this.array, 0, array, arrayIndex, this.Count);
            }
            bool ICollection<string>.Remove(string item) => throw new NotSupportedException();
            IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
        }
    }
}
