/*
 * Holds a budget amount staged for one assignment, period and GL account dimension value,
 * optionally narrowed by filter dimension values, with a submitted flag and an optional cell
 * formula. The identity fields have private setters, so only the constructor and the serializer
 * set them, while Amount, Submitted and CellFormula stay editable. GetAbsoluteDimensionSetIds
 * flattens the dimension values into one id array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Budgeting
{
	[Obfuscation(Exclude = true)]
	[DataContract(
		Namespace = RequestInfo.JetServiceNamespace,
		Name = "StagedEntry")]
	internal class StagedEntry : IExtensibleDataObject
	{
		#region Properties

		[DataMember]
		public long AssignmentId { get; private set; }

		/// <summary>
		/// The constructor stores the array it is given without copying it. A null here, from the
		/// constructor or from serialized data, reads as an empty array through
		/// FilterDimensionValueIds, which then stores that empty array.
		/// </summary>
		[DataMember]
		private long[] myFilterDimensionValueIds;

		public long[] FilterDimensionValueIds => myFilterDimensionValueIds ?? ( myFilterDimensionValueIds = new long[0] );

		[DataMember]
		public long GLAccountDimensionValueId { get; private set; }

		[DataMember]
		public long PeriodId { get; private set; }

		[DataMember]
		public decimal? Amount { get; set; }

		[DataMember]
		public bool Submitted { get; set; }

		[DataMember]
		public string CellFormula { get; set; }

		#endregion
		#region Constructors

		public StagedEntry(		long assignmentId, long periodId, 
								long glAccountDimensionValueId, decimal? amount, 
								bool submitted, long[] filterDimensionValueIds = null, 
								string cellFormula = null)
		{
			this.AssignmentId = assignmentId;
			this.myFilterDimensionValueIds = filterDimensionValueIds;
			this.PeriodId = periodId;
			this.GLAccountDimensionValueId = glAccountDimensionValueId;
			this.Amount = amount;
			this.Submitted = submitted;
			this.CellFormula = cellFormula;
		}

		#endregion
		#region IExtensibleDataObject

		public ExtensionDataObject ExtensionData { get; set; }

		#endregion
		#region Public Methods

		/// <summary>
		/// The GL account id always comes first, then the filter ids in stored order: GL 7 with
		/// filters [3, 5] gives [7, 3, 5], and with no filters it gives [7].
		/// </summary>
		public long[] GetAbsoluteDimensionSetIds()
		{
			List<long> dimSetIds = new List<long> { GLAccountDimensionValueId };
			dimSetIds.AddRange(FilterDimensionValueIds);
			return dimSetIds.ToArray();
		}

		#endregion
		#region Equality Methods

		public override bool Equals(object obj)
		{
			if(obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}

			StagedEntry other = (StagedEntry)obj;

			if(this.AssignmentId != other.AssignmentId)
			{
				return false;
			}

			// Filter ids must match position by position, so [3, 5] and [5, 3] are different
			// entries; a null array and an empty one compare equal because both read as empty.
			if(this.FilterDimensionValueIds.Length != other.FilterDimensionValueIds.Length)
			{
				return false;
			}

			if(this.FilterDimensionValueIds.Where((m, i) => m != other.FilterDimensionValueIds[i]).Any())
			{
				return false;
			}

			if(this.PeriodId != other.PeriodId)
			{
				return false;
			}

			if(this.GLAccountDimensionValueId != other.GLAccountDimensionValueId)
			{
				return false;
			}

			// Nullable comparison: a null Amount equals only another null Amount.
			if(this.Amount != other.Amount)
			{
				return false;
			}

			if(this.Submitted != other.Submitted)
			{
				return false;
			}

			if(!this.CellFormula.IsEquivalentTo(other.CellFormula))
			{
				return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			return (AssignmentId.GetHashCode() +
					PeriodId.GetHashCode() +
					GLAccountDimensionValueId.GetHashCode() +
					Amount?.GetHashCode() ??
					Submitted.GetHashCode() +
					CellFormula?.GetHashCode() ?? 0) +
					FilterDimensionValueIds.Sum(filterId => filterId.GetHashCode());
		}

		#endregion
	}
}
