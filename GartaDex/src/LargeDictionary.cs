/*
 * Implements a generic dictionary, also usable through the non-generic IDictionary, that stores
 * its entries across a list of Hashtable segments. New entries always go into the last segment,
 * and if adding there throws OutOfMemoryException a fresh segment is appended and the add is
 * repeated in it. Lookups, updates and removals scan the segments in list order and act on the
 * first one that holds the key. Reads take a read scope and writes a write scope from one shared
 * ReadWriteLock, and the same comparer is given to every segment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace GartaDex
{
    [CollectionDataContract]
    [Obfuscation(Exclude = true)]
    internal class LargeDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDictionary
    {
        /// <summary>
        /// Segments in creation order; only the last one receives new entries, and the rest are
        /// only read, updated in place or shrunk by Remove.
        /// </summary>
        [DataMember]
        private List<Hashtable> myHashtables;

        /// <summary>
        /// Creates the list on first access, so a null field, for example after Clear or in a fresh
        /// instance, acts as an empty dictionary.
        /// </summary>
        private List<Hashtable> Hashtables => myHashtables ?? (myHashtables = new List<Hashtable>());

        private Hashtable CurrentHashtable
        {
            get
            {
                // An empty list gets its first segment here, so the first Add after construction
                // or after Clear has somewhere to write.
                if (Hashtables.Count == 0)
                {
                    Hashtables.Add(CreateHashtable());
                }
                return Hashtables[Hashtables.Count - 1];
            }
        }

        /// <summary>
        /// Comparer handed to every Hashtable made by CreateHashtable; when it is null the segments
        /// use the keys' own Equals and GetHashCode.
        /// </summary>
        [DataMember]
        private IEqualityComparer IEqualityComparer { get; set; }

        private ReadWriteLock Lock { get; } = new ReadWriteLock();

        /// <summary>
        /// A separate object that no member here locks; synchronization inside the class goes
        /// through Lock.
        /// </summary>
        public object SyncRoot { get; } = new object();

        /// <summary>
        /// Wraps the two delegates in the nested EqualityComparer, so key equality and hashing in
        /// every segment run through them.
        /// </summary>
        public LargeDictionary(Func<TKey, TKey, bool> keyComparer = null, Func<TKey, int> keyHasher = null)
        {
            IEqualityComparer = new EqualityComparer(keyComparer, keyHasher);
        }

        public LargeDictionary(IEqualityComparer keyComparer)
        {
            IEqualityComparer = keyComparer;
        }

        /// <summary>
        /// A call with no arguments binds here rather than to the delegate constructor with its
        /// optional parameters, so keys use EqualityComparer&lt;TKey&gt;.Default.
        /// </summary>
        public LargeDictionary()
        {
            IEqualityComparer = EqualityComparer<TKey>.Default;
        }

        public int Count
        {
            get
            {
                using (Lock.EnterRead())
                {
                    // Adds up the per-segment counts; for example, segments holding 3 and 5
                    // entries give 8.
                    return Hashtables.Sum(h => h.Count);
                }
            }
        }

        public bool IsFixedSize => false;

        public bool IsReadOnly => false;

        public ICollection<TKey> Keys
        {
            get
            {
                // Builds a new list under the read scope and returns that copy, so later changes
                // to the dictionary do not show up in it.
                var returnValue = new List<TKey>();
                using (Lock.EnterRead())
                {
                    foreach (var hashtable in Hashtables)
                    {
                        foreach (TKey tKey in hashtable.Keys)
                        {
                            returnValue.Add(tKey);
                        }
                    }
                }
                return returnValue;
            }
        }

        ICollection IDictionary.Keys => Keys.ToArray();

        public ICollection<TValue> Values
        {
            get
            {
                var returnValue = new List<TValue>();
                using (Lock.EnterRead())
                {
                    foreach (var hashtable in Hashtables)
                    {
                        foreach (TValue tValue in hashtable.Values)
                        {
                            returnValue.Add(tValue);
                        }
                    }
                }
                return returnValue;
            }
        }

        ICollection IDictionary.Values => Values.ToArray();

        public bool IsSynchronized => false;

        public TValue this[TKey key]
        {
            get
            {
                using (Lock.EnterRead())
                {
                    var hashtable = Hashtables.Find(hashtable => hashtable.ContainsKey(key));
                    if (hashtable != null)
                    {
                        return (TValue)hashtable[key];
                    }
                }
                // A missing key throws ArgumentOutOfRangeException instead of returning a default
                // value; TryGetValue is the way to probe without an exception.
                throw new ArgumentOutOfRangeException(nameof(key));
            }
            set
            {
                using (Lock.EnterWrite())
                {
                    // An existing key is overwritten in the segment that holds it; otherwise the
                    // entry is appended to the current segment through Add.
                    var hashtable = Hashtables.Find(hashtable => hashtable.ContainsKey(key));
                    if (hashtable != null)
                    {
                        hashtable[key] = value;
                    }
                    else
                    {
                        Add(key, value);
                    }
                }
            }
        }

        public object this[object key]
        {
            get => this[(TKey)key];
            set => this[(TKey)key] = (TValue)value;
        }

        public void Add(TKey key, TValue value)
        {
            using (Lock.EnterWrite())
            {
                try
                {
                    // A Hashtable grows by reallocating its buckets, which can throw
                    // OutOfMemoryException for one very large table; the entry then goes into a
                    // new, smaller segment.
                    CurrentHashtable.Add(key, value);
                }
                catch (OutOfMemoryException)
                {
                    Hashtables.Add(CreateHashtable());
                    CurrentHashtable.Add(key, value);
                }
            }
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            using (Lock.EnterWrite())
            {
                Add(item.Key, item.Value);
            }
        }

        public void Add(object key, object value)
        {
            Add((TKey)key, (TValue)value);
        }

        /// <summary>
        /// Returns the existing value when the key is present; otherwise calls getValue once,
        /// stores its result and returns it. The action, if given, runs on whichever value is
        /// returned, and the whole sequence happens inside one write scope.
        /// </summary>
        public TValue TryAdd(TKey key, Func<TValue> getValue, Action<TValue> action = null)
        {
            using (Lock.EnterWrite())
            {
                if (TryGetValue(key, out var returnValue))
                {
                    action?.Invoke(returnValue);
                    return returnValue;
                }

                returnValue = getValue();
                Add(key, returnValue);
                action?.Invoke(returnValue);
                return returnValue;
            }
        }

        /// <summary>
        /// Gives callers the write scope itself, so they can group several operations; the scope
        /// ends when the returned object is disposed.
        /// </summary>
        public IDisposable EnterWriteLock()
        {
            return Lock.EnterWrite();
        }

        public void Clear()
        {
            using (Lock.EnterWrite())
            {
                // Drops every segment at once; CurrentHashtable creates a fresh one at the next
                // Add.
                Hashtables.Clear();
            }
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            using (Lock.EnterRead())
            {
                var hashtable = Hashtables.Find(hashtable => hashtable.ContainsKey(item.Key));
                if (hashtable != null)
                {
                    TValue value = (TValue)hashtable[item.Key];
                    // Two null values count as equal, for example a stored null matched against an
                    // item with a null value; otherwise the stored value's Equals decides, so a
                    // stored null compared with a non-null item value gives false.
                    return value == null && item.Value == null || value != null && value.Equals(item.Value);
                }
            }
            return false;
        }

        public bool Contains(object key)
        {
            return ContainsKey((TKey)key);
        }

        public bool ContainsKey(TKey key)
        {
            // A null key is rejected before any segment is searched; Remove and TryGetValue check
            // it the same way.
            if (key is null) throw new ArgumentNullException(nameof(key));

            using (Lock.EnterRead())
            {
                return Hashtables.Exists(hashtable => hashtable.ContainsKey(key));
            }
        }

        public bool ContainsValue(TValue value)
        {
            using (Lock.EnterRead())
            {
                return Hashtables.Exists(hashtable => hashtable.ContainsValue(value));
            }
        }

        /// <summary>
        /// Both CopyTo overloads always throw InvalidOperationException, so callers must enumerate
        /// the dictionary instead.
        /// </summary>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            throw new InvalidOperationException("Do not use LargeDictionary.CopyTo. See the method comment for more details.");
        }

        public void CopyTo(Array array, int index)
        {
            throw new InvalidOperationException("Do not use LargeDictionary.CopyTo. See the method comment for more details.");
        }

        public bool Remove(TKey key)
        {
            if (key is null) throw new ArgumentNullException(nameof(key));

            using (Lock.EnterWrite())
            {
                // Removes the key only from the first segment that holds it; segments that become
                // empty stay in the list.
                var hashtable = Hashtables.Find(hashtable => hashtable.ContainsKey(key));
                if (hashtable != null)
                {
                    hashtable.Remove(key);
                    return true;
                }
            }
            return false;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            using (Lock.EnterWrite())
            {
                return Remove(item.Key);
            }
        }

        public void Remove(object key)
        {
            Remove((TKey)key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (key is null) throw new ArgumentNullException(nameof(key));

            using (Lock.EnterRead())
            {
                var hashtable = Hashtables.Find(hashtable => hashtable.ContainsKey(key));
                if (hashtable != null)
                {
                    value = (TValue)hashtable[key];
                    return true;
                }
            }

            value = default;
            return false;
        }

        /// <summary>
        /// The iterator body runs lazily, so the read scope is entered on the first MoveNext and
        /// held until enumeration finishes or the enumerator is disposed.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            using (Lock.EnterRead())
            {
                foreach (var hashtable in Hashtables)
                {
                    foreach (DictionaryEntry item in hashtable)
                    {
                        yield return new KeyValuePair<TKey, TValue>((TKey)item.Key, (TValue)item.Value);
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            // Copies every entry into a new Dictionary and returns its enumerator, so non-generic
            // enumeration works on a snapshot and holds no lock while it runs.
            return new Dictionary<TKey, TValue>(this).GetEnumerator();
        }

        /// <summary>
        /// Called for the first segment and for each one added after an OutOfMemoryException, so
        /// every segment uses the same comparer.
        /// </summary>
        private Hashtable CreateHashtable()
        {
            if (IEqualityComparer == null)
            {
                return new Hashtable();
            }
            else
            {
                return new Hashtable(IEqualityComparer);
            }
        }
        /// <summary>
        /// Adapts the two delegates to both the non-generic and the generic comparer interfaces;
        /// the object overloads cast their arguments to TKey before calling them.
        /// </summary>
        private class EqualityComparer : IEqualityComparer, IEqualityComparer<TKey>
        {
            private Func<TKey, TKey, bool> Comparer { get; set; }
            private Func<TKey, int> Hasher { get; set; }

            public EqualityComparer(Func<TKey, TKey, bool> comparer, Func<TKey, int> hasher)
            {
                Comparer = comparer;
                Hasher = hasher;
            }

            /// <summary>
            /// Declared new because it hides the static object.Equals(object, object) with the same
            /// signature.
            /// </summary>
            public new bool Equals(object x, object y)
            {
                return Comparer((TKey)x, (TKey)y);
            }

            public int GetHashCode(object obj)
            {
                return Hasher((TKey)obj);
            }

            public bool Equals(TKey x, TKey y)
            {
                return Comparer(x, y);
            }

            public int GetHashCode(TKey obj)
            {
                return Hasher(obj);
            }
        }
    }
}
