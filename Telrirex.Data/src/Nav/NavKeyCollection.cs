using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Data.Nav
{    
	/// <summary>
	/// Read-only list of a table's keys, serialized with the data transfer.
	/// </summary>
	[DataContract]
	[Obfuscation(Exclude = true)]	// do not obfuscate as this class is serialzed as part of the data transfer
	internal class NavKeyCollection : ReadOnlyCollectionBase<NavKey>
	{
		public NavKeyCollection(IEnumerable<NavKey> fields) : base(fields) { }
	}
}
