// Stand-in for the Godot engine: Godot.Collections over .NET lists and insertion-ordered dictionaries.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Godot.Collections
{
    public sealed class Array : IList<Variant>, IReadOnlyList<Variant>
    {
        private readonly List<Variant> _items = new();

        public Array()
        {
        }

        public Array(IEnumerable<Variant> items)
        {
            _items.AddRange(items);
        }

        public Variant this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public void Add(Variant item) => _items.Add(item);
        public void Clear() => _items.Clear();
        public bool Contains(Variant item) => _items.Any(i => Equals(i.Obj, item.Obj));
        public void CopyTo(Variant[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public IEnumerator<Variant> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public int IndexOf(Variant item) => _items.FindIndex(i => Equals(i.Obj, item.Obj));
        public void Insert(int index, Variant item) => _items.Insert(index, item);
        public void RemoveAt(int index) => _items.RemoveAt(index);

        public bool Remove(Variant item)
        {
            var i = IndexOf(item);
            if (i < 0)
            {
                return false;
            }

            _items.RemoveAt(i);
            return true;
        }

        /// <summary>
        /// deep is ignored, so the copy is always shallow and any nested arrays or dictionaries
        /// stay shared. Godot's deep duplicate copies them as well.
        /// </summary>
        public Array Duplicate(bool deep = false) => new(_items);
    }

    public sealed class Array<[MustBeVariant] T> : IList<T>, IReadOnlyList<T>
    {
        private readonly List<T> _items = new();

        public Array()
        {
        }

        public Array(IEnumerable<T> collection)
        {
            _items.AddRange(collection);
        }

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public void Add(T item) => _items.Add(item);
        public void Clear() => _items.Clear();
        public bool Contains(T item) => _items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public int IndexOf(T item) => _items.IndexOf(item);
        public void Insert(int index, T item) => _items.Insert(index, item);
        public bool Remove(T item) => _items.Remove(item);
        public void RemoveAt(int index) => _items.RemoveAt(index);
        /// <summary>
        /// deep is ignored here too, so the copy is always shallow.
        /// </summary>
        public Array<T> Duplicate(bool deep = false) => new(_items);
    }

    public sealed class Dictionary : IDictionary<Variant, Variant>
    {
        private readonly OrderedDictionary<object, Variant> _items = new();

        public Variant this[Variant key]
        {
            get => _items[key.Obj];
            set => _items[key.Obj] = value;
        }

        public ICollection<Variant> Keys => _items.Keys.Select(Variant.Wrap).ToList();
        public ICollection<Variant> Values => _items.Values.ToList();
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public void Add(Variant key, Variant value) => _items.Add(key.Obj, value);
        public void Add(KeyValuePair<Variant, Variant> item) => Add(item.Key, item.Value);
        public void Clear() => _items.Clear();
        /// <summary>
        /// Only the key is checked. Godot's pair Contains also requires the stored value to equal
        /// the pair's value.
        /// </summary>
        public bool Contains(KeyValuePair<Variant, Variant> item) => _items.ContainsKey(item.Key.Obj);
        public bool ContainsKey(Variant key) => _items.ContainsKey(key.Obj);

        public void CopyTo(KeyValuePair<Variant, Variant>[] array, int arrayIndex) =>
            this.ToList().CopyTo(array, arrayIndex);

        public IEnumerator<KeyValuePair<Variant, Variant>> GetEnumerator() =>
            _items.Select(p => new KeyValuePair<Variant, Variant>(Variant.Wrap(p.Key), p.Value)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public bool Remove(Variant key) => _items.Remove(key.Obj);
        /// <summary>
        /// Removes by key even when the stored value differs from the pair's. Godot removes an
        /// entry only when both key and value match.
        /// </summary>
        public bool Remove(KeyValuePair<Variant, Variant> item) => Remove(item.Key);
        public bool TryGetValue(Variant key, [MaybeNullWhen(false)] out Variant value) => _items.TryGetValue(key.Obj, out value);
    }

    public sealed class Dictionary<[MustBeVariant] TKey, [MustBeVariant] TValue> :
        IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>
    {
        private readonly OrderedDictionary<TKey, TValue> _items = new();

        public Dictionary()
        {
        }

        public Dictionary(IDictionary<TKey, TValue> dictionary)
        {
            foreach (var pair in dictionary)
            {
                _items.Add(pair.Key, pair.Value);
            }
        }

        public TValue this[TKey key]
        {
            get => _items[key];
            set => _items[key] = value;
        }

        public ICollection<TKey> Keys => _items.Keys;
        public ICollection<TValue> Values => _items.Values;
        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => _items.Keys;
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => _items.Values;
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public void Add(TKey key, TValue value) => _items.Add(key, value);
        public void Add(KeyValuePair<TKey, TValue> item) => _items.Add(item.Key, item.Value);
        public void Clear() => _items.Clear();
        public bool Contains(KeyValuePair<TKey, TValue> item) => _items.Contains(item);
        public bool ContainsKey(TKey key) => _items.ContainsKey(key);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)_items).CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public bool Remove(TKey key) => _items.Remove(key);
        /// <summary>
        /// Removes by key alone, unlike Godot, which also requires the value to match.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item) => _items.Remove(item.Key);
        public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value) => _items.TryGetValue(key, out value);
        /// <summary>
        /// deep is ignored, so nested collections remain shared.
        /// </summary>
        public Dictionary<TKey, TValue> Duplicate(bool deep = false) => new(_items);
    }
}

namespace Godot
{
    [System.AttributeUsage(System.AttributeTargets.GenericParameter)]
    public sealed class MustBeVariantAttribute : System.Attribute
    {
    }
}
