/*
 * Holds TableLink items in a serializable collection; the second constructor rejects a null
 * sequence and adds each item in enumeration order.
 */
using System;
using System.Collections.Generic;
using GartaDex;
using System.Runtime.Serialization;

namespace Telrirex.Data.Shared
{
	[Serializable, DataContract]
	internal class TableLinkCollection : CollectionBase<TableLink>
	{
		public TableLinkCollection() { }

		public TableLinkCollection(IEnumerable<TableLink> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			foreach (var i in items)
			{
				Add(i);
			}
		}
	}
}
