/*
 * Describes one year by its number and start and end dates, with a collection of period
 * definitions that starts empty and is filled by callers through Periods. Equality compares all
 * four members, with Periods compared through its own Equals.
 */
using GartaDex;

using System;
using System.Runtime.Serialization;

namespace Telrirex.Data.Ado
{
	[DataContract]
	internal class GpYearDefinition
	{
		[DataMember]
		public int Year { get; private set; }

		[DataMember]
		public GpPeriodDefinitionCollection Periods { get; private set; }

        [DataMember]
        public DateTime StartDate { get; private set; }

        [DataMember]
        public DateTime EndDate { get; private set; }

        public GpYearDefinition( int year, DateTime start, DateTime end )
		{
			Year = year;
			Periods = new GpPeriodDefinitionCollection();
            StartDate = start;
            EndDate = end;
		}

        public bool ContainsDate( DateTime date )
        {
            // Both bounds are inclusive and compare the full DateTime including time, so if
            // EndDate is at midnight, any later time on that same day falls outside the year.
            return date >= this.StartDate && date <= this.EndDate;
        }

        public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			GpYearDefinition value = (GpYearDefinition)obj;

			if (Year != value.Year)
			{
				return false;
			}

			if (!StartDate.Equals(value.StartDate))
			{
				return false;
			}

			if (!EndDate.Equals(value.EndDate))
			{
				return false;
			}


			if (!Periods.Equals(value.Periods))
			{
				return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			return 0 ^ Year ^ StartDate.GetHashCode() ^ EndDate.GetHashCode() ^ Periods.GetHashCode();
		}
	}
}
