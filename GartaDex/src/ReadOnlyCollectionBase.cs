/*
 * Abstract, data-contract serializable list wrapper that exposes its items for reading only.
 * Derived classes fill it through the constructor or change it through the protected List
 * property. Nulls are dropped on construction and the indexer setter throws. Equality compares
 * elements pairwise in order, while the hash ignores order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace GartaDex
{
    /// <summary>
    /// Read-only collection implementation and list wrapper.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class ReadOnlyCollectionBase<T> : IEnumerable<T>, IExtensibleDataObject
    {
        #region Properties

        public virtual T this[int index]
        {
            get { return List[index]; }
            // Setting always throws NotSupportedException; a derived class that must change items
            // goes through List instead.
            set { throw new NotSupportedException("The value cannot be set because this collection is read-only."); }
        }

        public virtual int Count => myList.Count;

        public virtual bool IsReadOnly => true;

        protected List<T> List => myList;

        /// <summary>
        /// ExtensibleDataObject member used to store extensions to the serialized data for backward compatibility.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        #region Fields

        [DataMember] private List<T> myList;

        #endregion

        #region Initialization

        protected ReadOnlyCollectionBase() : this(null) { }

        protected ReadOnlyCollectionBase(IEnumerable<T> items)
        {
            myList = new List<T>();

            // A null source is treated as empty and null items are skipped, so the input [a, null,
            // b] yields a Count of 2.
            if (items != null)
                foreach (T item in items)
                    if (item != null)
                        myList.Add(item);
        }

        #endregion

        #region Other

        public virtual bool Contains(T item) => List.Contains(item);

        public virtual int IndexOf(T item) => List.IndexOf(item);

        public virtual void CopyTo(T[] array, int arrayIndex) => List.CopyTo(array, arrayIndex);

        /// <summary>
        /// Returns a new shallow List copy, so adding to or removing from the result leaves this
        /// collection unchanged; it hides object.MemberwiseClone by name.
        /// </summary>
        public virtual IList<T> MemberwiseClone() => new List<T>(List);

        public void ForEach(Action<T> action) => List.ForEach(action);

        /// <summary>
        /// Boxes the list's struct enumerator; changing List while enumerating throws
        /// InvalidOperationException.
        /// </summary>
        public virtual IEnumerator<T> GetEnumerator() => (IEnumerator<T>)List.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion


        public override bool Equals(object obj)
        {
            // The exact runtime types must match, so two different derived classes holding the
            // same items are unequal.
            if (obj == null || GetType() != obj.GetType())
                return false;

            var other = (ReadOnlyCollectionBase<T>)obj;
            if (Count != other.Count)
                return false;

            for (int i = 0; i < Count; i++)
            {
                // XOR is true when exactly one side is null, which makes the pair unequal.
                if ((this[i] == null) ^ (other[i] == null))
                    return false;

                if (this[i] != null)
                    if (!this[i].Equals(other[i]))
                        return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            int hashValue = 0;
            foreach (T item in this)
            {
                // XOR of item hashes is order-independent, so [a, b] and [b, a] hash the same even
                // though Equals is false for them. Duplicates cancel out: [a, a] hashes to 0.
                hashValue ^= (item == null ? 0 : item.GetHashCode());
            }

            return hashValue;
        }
    }
}
