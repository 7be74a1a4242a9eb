using System;
using System.Linq;
using System.Runtime.Serialization;
using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Data.Shared
{
    /// <summary>
    /// Provides an enumerator object that contains special filters. Special fields can then be used to determine what fields the user sees.
    /// Provides methods and properties to access and manipulate the collection.
    /// </summary>
    [DataContract]
    [KnownType(typeof(SpecialFilterPair))]
    internal class SpecialFilterCollection : FilterCollectionBase<string>
    {
        #region Properties

        /// <summary>
        /// Returns the special filter with a specified index in the collection.
        /// </summary>
        /// <param name="index">The index to the filter in the collection.</param>
        /// <returns>Returns a special filter pair from the collection.</returns>
        public new SpecialFilterPair this[int index]
        {
            // The cast assumes every stored pair is a SpecialFilterPair; a base-type pair added
            // elsewhere throws InvalidCastException here.
            get { return (SpecialFilterPair)FilterPairs[index]; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the collection contains the specified filter.
        /// </summary>
        /// <param name="filter">The filter pair to search for as an object.</param>
        /// <returns>Returns a value indicating whether the filter exists within the collection.</returns>
        public bool Contains(SpecialFilterPair filter)
        {
            return this.FilterPairs.Contains(filter);
        }

        /// <summary>
        /// Inserts a special filter into the end of filter collection.
        /// </summary>
        /// <param name="filterField">The special field ID to append to the collection as a string.</param>
        /// <param name="filterValue">The value of the filter to append to the collection as a string.</param>
        /// <param name="type">The special filter's type.</param>
        /// <param name="reverseSign">Indicates whether the value should have its sign reversed (default=false).</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="filterField"/> argument is <c>null</c> or empty.</exception>
        public void Add(string filterField, string filterValue, SpecialFilterType type, bool reverseSign = false)
        {
            this.FilterPairs.Add(new SpecialFilterPair(filterField, filterValue, type, reverseSign));
        }

        /// <summary>
        /// Inserts a filter pair into the end of filter collection.
        /// </summary>
        /// <param name="filter">The special field ID to append to the collection as an object.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="filter"/> argument is <c>null</c>.</exception>
        public void Add(SpecialFilterPair filter)
        {
            this.FilterPairs.Add(filter);
        }

        /// <summary>
        /// Inserts a special filter into the end of filter collection.
        /// </summary>
        /// <param name="filterField">The special field ID to append to the collection as a string.</param>
        /// <param name="filterValue">The value of the filter to append to the collection as a string.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="filterField"/> argument is <c>null</c>.</exception>
        public override void Add(string filterField, string filterValue)
        {
            // The base-signature overload defaults to a Sum filter with no sign reversal and does
            // not validate its arguments.
            this.FilterPairs.Add(new SpecialFilterPair(filterField, filterValue, SpecialFilterType.Sum, false));
        }

        /// <summary>
        /// Copies the elements of the collection to the specified collection.
        /// </summary>
        /// <param name="filterCollection">The collection to which to copy the members of the collection.</param>
        public override void CopyTo(FilterCollectionBase<string> filterCollection)
        {
            // The target is cleared first; copying to a plain collection falls back to the base
            // copy and drops Type and ReverseSign.
            filterCollection.Clear();
            var sfFilterCollection = filterCollection as SpecialFilterCollection;
            if (sfFilterCollection != null)
            {
                foreach (var pair in this.FilterPairs.Cast<SpecialFilterPair>())
                    sfFilterCollection.Add(pair.Field, pair.Value, pair.Type, pair.ReverseSign);
            }
            else
                base.CopyTo(filterCollection);
        }

        #endregion
    }
}
