/*
 * A serializable list of year definitions. The second constructor fills it from any sequence of
 * years, and everything else comes from CollectionBase.
 */
using GartaDex;

using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telrirex.Data.Ado
{
	[DataContract]
	internal class GpYearDefinitionCollection : CollectionBase<GpYearDefinition>
	{
		#region Constructor
		public GpYearDefinitionCollection() : base() { }
		public GpYearDefinitionCollection(IEnumerable<GpYearDefinition> years) : base(years) { }
		#endregion Constructor
	}
}
