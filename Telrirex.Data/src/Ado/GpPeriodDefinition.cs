/*
 * Holds a numbered date range that can be serialized as a data contract, tests dates against it
 * and compares ranges by value.
 */
using System;
using System.Runtime.Serialization;

using GartaDex;


namespace Telrirex.Data.Ado
{
	[DataContract]
	internal class GpPeriodDefinition
	{
		[DataMember]
		public int Id { get; private set; }
		[DataMember]
		public DateTime StartDate { get; private set; }
		[DataMember]
		public DateTime EndDate { get; private set; }


		public GpPeriodDefinition(int id, DateTime start, DateTime end)
		{
			Id = id;
			StartDate = start;
			EndDate = end;
		}

		public bool ContainsDate(DateTime date)
		{
			// Both bounds are inclusive, so a date equal to EndDate still counts as contained.
			return (date >= StartDate && date <= EndDate);
		}

		public override bool Equals(object obj)
		{
			// Runtime types must match exactly, so a subclass instance never equals a base
			// instance.
			if (ReferenceEquals(obj, null) || GetType() != obj.GetType())
				return false;

			var other = (GpPeriodDefinition)obj;

			if (Id != other.Id)
				return false;

			return (StartDate.Equals(other.StartDate) && EndDate.Equals(other.EndDate));
		}

		public override int GetHashCode()
		{
			return (0 ^ Id ^ StartDate.GetHashCode() ^ EndDate.GetHashCode());
		}

	}
}
