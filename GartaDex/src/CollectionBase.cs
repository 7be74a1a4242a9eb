using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GartaDex
{
    /// <summary>
    /// Provides a strongly-typed base collection from which to inherit.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the items to enumerate.
    /// </typeparam>
    [Serializable]
    [DataContract]
    public abstract class CollectionBase<T> : ReadOnlyCollectionBase<T>, IList<T>
        where T : class
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionBase{T}" /> class.
        /// </summary>
        protected CollectionBase() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionBase{T}" /> class.
        /// </summary>
        /// <param name="items">
        /// The default items for this instance of the collection.
        /// </param>
        protected CollectionBase(IEnumerable<T> items) : base(items) { }

        #endregion

        #region IList Members

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to get or set.</param>
        /// <returns>
        /// The element at the specified index.
        /// </returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// <paramref name="index" /> is not a valid index in the 
        /// <see cref="T:System.Collections.Generic.List`1" />.
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The property is set and the <see cref="T:System.Collections.Generic.IList`1" /> is read-only.
        /// </exception>
        public override T this[int index]
        {
            get
            {
                return base[index];
            }

            set
            {
                // Assigning null through the indexer is silently ignored, and the existing element
                // stays in place.
                if (value != null)
                {
                    List[index] = value;
                }
            }
        }

        /// <summary>
        /// Inserts an item to the <see cref="T:System.Collections.Generic.IList`1" /> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The item to insert into the list.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// <paramref name="index" /> is not a valid index in the <see cref="T:System.Collections.Generic.IList`1" />.
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The <see cref="T:System.Collections.Generic.IList`1" /> is read-only.
        /// </exception>
        public virtual void Insert(int index, T item)
        {
            // Null items are dropped without an exception. After a null insert, the count is
            // unchanged.
            if (item != null)
            {
                List.Insert(index, item);
            }
        }

        /// <summary>
        /// Removes the <see cref="T:System.Collections.Generic.IList`1" /> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// <paramref name="index" /> is not a valid index in the <see cref="T:System.Collections.Generic.IList`1" />.
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The <see cref="T:System.Collections.Generic.IList`1" /> is read-only.
        /// </exception>
        public virtual void RemoveAt(int index)
        {
            List.RemoveAt(index);
        }

        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
        /// <exception cref="T:System.NotSupportedException">
        /// The <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.
        /// </exception>
        public virtual void Add(T item)
        {
            // Because Add skips null items, AddRange of a sequence that contains nulls adds fewer
            // items than it was given.
            if (item != null)
            {
                List.Add(item);
            }
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <exception cref="T:System.NotSupportedException">
        /// The <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.
        /// </exception>
        public virtual void Clear()
        {
            List.Clear();
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.IList`1" /> is read-only.
        /// </summary>
        /// <value>
        /// Always <c>false</c>.
        /// </value>
        public override Boolean IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the 
        /// <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
        /// <returns>
        /// Returns <c>true</c> if <paramref name="item" /> was successfully removed 
        /// from the <see cref="T:System.Collections.Generic.ICollection`1" />; otherwise, <c>false</c>. This method 
        /// also returns <c>false</c> if item is not found in the original <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </returns>
        /// <exception cref="T:System.NotSupportedException">
        /// The <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.
        /// </exception>
        public virtual bool Remove(T item)
        {
            // Removing a null item or a missing item returns false.
            return List.Remove(item);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the collection of <typeparamref name="T" /> to the end of the collection.
        /// </summary>
        /// <param name="items">
        /// The collection of the sequences to add.
        /// </param>
        public virtual void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // Each item goes through the virtual Add, so overrides and the null filter still
            // apply.
            items.ForEach(item => Add(item));
        }

        #endregion
    }
}
