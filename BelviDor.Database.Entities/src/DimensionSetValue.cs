/*
 * A link row that pairs one dimension set with one dimension value, forming a many-to-many join.
 */
namespace BelviDor.Database.Entities
{
	public class DimensionSetValue
	{
		public long DimensionSetId { get; set; }
		public long DimensionValueId { get; set; }

		public virtual DimensionSet DimensionSet { get; set; }

		public virtual DimensionValue DimensionValue { get; set; }
	}

}
