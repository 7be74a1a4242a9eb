/*
 * A base dictionary that forwards each operation to an inner Dictionary, created in the one
 * constructor the others chain to. Add, the indexer, Clear and Remove(key) are virtual so a
 * subclass can check or track changes. Contains, CopyTo and Remove(pair) go straight to the inner
 * dictionary and skip any such override.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GartaDex
{
    /// <summary>
    /// Provides a strongly-typed base dictionary from which to inherit. The entries are kept in
    /// an inner dictionary that derived classes reach through Dictionary.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class DictionaryBase<TKey, TValue> : IDictionary<TKey, TValue>
    {
        protected DictionaryBase() : this(null, null) { }

        protected DictionaryBase(IEqualityComparer<TKey> comparer) : this(null, comparer) { }

        protected DictionaryBase(IEnumerable<KeyValuePair<TKey, TValue>> items) : this(items, null) { }

        protected DictionaryBase(IEnumerable<KeyValuePair<TKey, TValue>> items, IEqualityComparer<TKey> comparer)
        {
            // A null comparer falls back to TKey's default equality, which for strings is
            // case-sensitive ordinal matching.
            Dictionary = new Dictionary<TKey, TValue>(comparer ?? EqualityComparer<TKey>.Default);
            // Seeding calls the virtual Add from the base constructor, so a derived override runs
            // before the derived constructor body has set its fields. A duplicate key in items
            // throws ArgumentException.
            if (items != null)
                foreach (var item in items)
                    Add(item);
        }

        /// <summary>
        /// Data-contract deserialization runs no constructor, so this member and its private setter
        /// are what restore the entries.
        /// </summary>
        [DataMember]
        protected Dictionary<TKey, TValue> Dictionary { get; private set; }

        public virtual TValue this[TKey key]
        {
            // Reading a missing key throws KeyNotFoundException, while setting one adds or
            // replaces it.
            get => Dictionary[key];
            set => Dictionary[key] = value;
        }

        public ICollection<TKey> Keys => Dictionary.Keys;

        public ICollection<TValue> Values => Dictionary.Values;

        public int Count => Dictionary.Count;

        public bool IsReadOnly => false;

        public virtual void Add(TKey key, TValue value) => Dictionary.Add(key, value);

        public virtual void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public virtual void Clear() => Dictionary.Clear();

        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)Dictionary).Contains(item);

        public bool ContainsKey(TKey key) => Dictionary.ContainsKey(key);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)Dictionary).CopyTo(array, arrayIndex);

        public virtual bool Remove(TKey key) => Dictionary.Remove(key);

        /// <summary>
        /// This removes only when both the key and the value match, and it skips the virtual
        /// Remove(key).
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)Dictionary).Remove(item);

        public bool TryGetValue(TKey key, out TValue value) => Dictionary.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => Dictionary.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
