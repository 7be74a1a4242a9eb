/*
 * Wraps period definitions in a data-contract collection; the second constructor hands an existing
 * sequence of periods to the base collection.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

using GartaDex;


namespace Telrirex.Data.Ado
{
	[DataContract]
	internal class GpPeriodDefinitionCollection : CollectionBase<GpPeriodDefinition>
	{
		public GpPeriodDefinitionCollection()
		{
		}

		public GpPeriodDefinitionCollection(IEnumerable<GpPeriodDefinition> periods)
			: base(periods)
		{
		}
	}
}
