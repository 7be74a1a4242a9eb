using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Data.Shared
{
	/// <summary>
	/// Provides an enumerator object that contains filters. Filters can then be used to filter records based on the filter data.
	/// Provides methods and properties to access and manipulate the collection.
	/// </summary>
	[DataContract]
    [KnownType(typeof(StringFilterPair))]
	internal class StringFilterCollection : FilterCollectionBase<string>, IEnumerable<StringFilterPair>
	{
		#region Constants

		private const string XmlStringFilterElement = "stringFilter";

		#endregion

		#region Methods

		/// <summary>
		/// Inserts a filter into the end of filter collection.
		/// </summary>
		/// <param name="filterField">The ID of the filter field to append to the collection as a string.</param>
		/// <param name="filterValue">The value of the filter to append to the collection as a string.</param>
		/// <exception cref="EmptyFilterFieldException">
		/// Thrown if the <paramref name="filterField"/> argument is <c>null</c> or empty.
		/// </exception>
		/// <exception cref="EmptyFilterException">
		/// Thrown if the <paramref name="filterValue"/> argument is <c>null</c> or empty.
		/// </exception>
		public override void Add(string filterField, string filterValue)
		{
			// The three-flag pair is created with all optional flags off unless the overloads
			// below set them.
			ValidateArguments(filterField, filterValue);
			FilterPairs.Add(new StringFilterPair(filterField, filterValue, false, false, false));
		}
		/// <summary>
		/// Inserts a filter into the end of filter collection.
		/// </summary>
		/// <param name="filterField">The ID of the filter field to append to the collection as a string.</param>
		/// <param name="filterValue">The value of the filter to append to the collection as a string.</param>
		/// <param name="isReportOption">Indicates whether this is a parameter or a field filter.</param>
		/// <exception cref="EmptyFilterFieldException">
		/// Thrown if the <paramref name="filterField"/> argument is <c>null</c> or empty.
		/// </exception>
		/// <exception cref="EmptyFilterException">
		/// Thrown if the <paramref name="filterValue"/> argument is <c>null</c> or empty.
		/// </exception>
		public void Add(string filterField, string filterValue, bool isReportOption)
		{
			ValidateArguments(filterField, filterValue);
			FilterPairs.Add(new StringFilterPair(filterField, filterValue, isReportOption, false, false));
		}
		/// <summary>
		/// Inserts a filter into the end of filter collection.
		/// </summary>
		/// <param name="filterField">The ID of the filter field to append to the collection as a string.</param>
		/// <param name="filterValue">The value of the filter to append to the collection as a string.</param>
		/// <param name="isReportOption">Indicates whether this is a parameter or a field filter.</param>
		/// <param name="isDateFilter">Indicates whether this is a date filter or a normal string filter.</param>
		/// <exception cref="EmptyFilterFieldException">
		/// Thrown if the <paramref name="filterField"/> argument is <c>null</c> or empty.
		/// </exception>
		/// <exception cref="EmptyFilterException">
		/// Thrown if the <paramref name="filterValue"/> argument is <c>null</c> or empty.
		/// </exception>
		public void Add(string filterField, string filterValue, bool isReportOption, bool isDateFilter)
		{
			ValidateArguments(filterField, filterValue);
			FilterPairs.Add(new StringFilterPair(filterField, filterValue, isReportOption, isDateFilter, false));
		}
		/// <summary>
		/// Inserts a string filter into the end of filter collection.
		/// </summary>
        /// <param name="filter">The string filter to append to the collection.</param>
		/// <exception cref="EmptyFilterFieldException">
		/// Thrown if the <paramref name="filter"/>'s field is empty.
		/// </exception>
		/// <exception cref="EmptyFilterException">
		/// Thrown if the <paramref name="filter"/>'s value is empty.
		/// </exception>
        public void Add(StringFilterPair filter)
		{
			// This overload skips ValidateArguments, so a pair with an empty field or value can
			// still be stored.
			FilterPairs.Add(filter);
		}
		/// <summary>
		/// Determines whether the collection contains the specified filter.
		/// </summary>
		/// <param name="filterPair">The filter pair to search for as an object.</param>
		/// <returns>Returns a value indicating whether the filter exists within the collection.</returns>
		public bool Contains(StringFilterPair filterPair)
		{
			return FilterPairs.Contains(filterPair);
		}
		/// <summary>
		/// Determines whether a filter collection has report options.
		/// </summary>
		/// <returns>Returns a value indicating whether a collection has one or more report options.</returns>
		public bool HasReportOptions()
		{
			// Stops at the first report option; an empty collection returns false.
			foreach (StringFilterPair filterPair in this)
			{
				if (filterPair.IsReportOption)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Initializes the collection with the data from a given XML element.
		/// </summary>
		/// <param name="element">The XML element which contains the data to load into the collection.</param>
		/// <exception cref="ArgumentNullException">
		/// Thrown when the <paramref name="element"/> argument is <c>null</c>.
		/// </exception>
		public void LoadXml(XElement element)
		{
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

			// Loading replaces existing filters rather than appending to them.
			Clear();
		    element.Elements(XName.Get(XmlStringFilterElement, SR.XmlNamespaceName))
		        .ForEach(x => Add(StringFilterPair.LoadXml(x)));
		}

		/// <summary>
		/// Returns an XML element representing the filter pair.
		/// </summary>
		/// <param name="name">The element name as a string.</param>
		/// <param name="namespaceName">The element namespace as a string</param>
		/// <returns>An XML element representing the filter pair.</returns>
		/// <exception cref="ArgumentNullException">
		/// Thrown when <paramref name="name"/> is <c>null</c> or empty.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// Thrown when <paramref name="namespaceName"/> is <c>null</c> or empty.
		/// </exception>
		public XElement ToElement(string name, string namespaceName)
		{
		    if (String.IsNullOrEmpty(name))
		    {
		        throw new ArgumentNullException("name");
		    }
		    if (String.IsNullOrEmpty(namespaceName))
		        throw new ArgumentNullException("namespaceName");
		    return new XElement(XName.Get(name, namespaceName),
		                         FilterPairs.Cast<StringFilterPair>().Select(stringFilter => stringFilter.ToElement(XmlStringFilterElement, SR.XmlNamespaceName)));
		}

		#endregion

		#region Implementation of IEnumerable<out FilterPair>

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.</returns>
		public new IEnumerator<StringFilterPair> GetEnumerator()
		{
            // Hides the base enumerator so foreach over this type yields StringFilterPair
            // directly.
            return FilterPairs.Cast<StringFilterPair>().GetEnumerator();
        }

		#endregion

		#region Filter Utilities

		/// <summary>
		/// Validates the filter arguments.
		/// </summary>
		/// <param name="filterField">The filter field as a string.</param>
		/// <param name="filterValue">The filter value as a string.</param>
		/// <exception cref="EmptyFilterFieldException">
		/// Thrown if the <paramref name="filterField"/> argument is <c>null</c> or empty.
		/// </exception>
		/// <exception cref="EmptyFilterException">
		/// Thrown if the <paramref name="filterValue"/> argument is either <c>null</c> or empty.
		/// </exception>
		private void ValidateArguments(string filterField, string filterValue)
		{
			if (string.IsNullOrEmpty(filterField))
				throw new EmptyFilterFieldException();
			// The field is checked first, so an empty field and value reports the missing field.
			if (string.IsNullOrEmpty(filterValue))
				throw new EmptyFilterException(filterField);
		}

		#endregion
    }
}
