/*
 * Serializable slicer visual: the member and hierarchy level it filters on, the selected filter
 * values, and an optional relative date filter with the list of relative date choices offered.
 * Both collections are created on first read, so callers and Equals never see null, even when the
 * backing field was left unset. Equals adds these fields to the base visual comparison and
 * compares collections element by element in order. GetHashCode XORs the same fields.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Namespace = Constants.TelrirexServiceSchemaNamespace, Name = "Slicer")]
	internal class Slicer : DataVisualBase
	{
		/// <summary>
		/// The backing field is the serialized member. The public property has only a getter, so
		/// callers fill the list by adding items.
		/// </summary>
		[DataMember(Name = "slicerFilterValues")]
		private Collection<string> mySlicerFilterValues;

		[DataMember(Name = "availableRelativeDateFilters")]
		private Collection<ValuePair> myAvailableRelativeDateFilters;

		[DataMember(Name = "member")]
		public string Member { get; set; }

		public Collection<string> SlicerFilterValues
		{
			get { return mySlicerFilterValues ?? (mySlicerFilterValues = new Collection<string>()); }
		}

		[DataMember(Name = "hierarchyLevel")]
		public string HierarchyLevel { get; set; }

		[DataMember(Name = "isRelativeDateFilter")]
		public bool IsRelativeDateFilter { get; set; }

		[DataMember(Name = "relativeDateSlicerFilter")]
		public RelativeDateFilter RelativeDateSlicerFilter { get; set; }

		public Collection<ValuePair> AvailableRelativeDateFilters
		{
			get { return myAvailableRelativeDateFilters ?? (myAvailableRelativeDateFilters = new Collection<ValuePair>()); }
		}

		public Slicer()
			: base(VisualType.Slicer)
		{
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			var other = (Slicer) obj;
			if (!base.Equals(other))
			{
				return false;
			}

			// Checking the count first keeps the indexed lookup other.SlicerFilterValues[i] below
			// in range.
			if (SlicerFilterValues.Count != other.SlicerFilterValues.Count)
			{
				return false;
			}

			if (SlicerFilterValues.Where((v, i) => !v.Equals(other.SlicerFilterValues[i])).Any())
			{
				return false;
			}

			// XOR is true when exactly one side is null. For example, null against "Year" is
			// unequal, while null against null falls through to the next check.
			if ((HierarchyLevel == null) ^ (other.HierarchyLevel == null))
			{
				return false;
			}

			if (HierarchyLevel != null && !HierarchyLevel.Equals(other.HierarchyLevel))
			{
				return false;
			}

			if (!string.Equals(Member, other.Member))
			{
				return false;
			}

			if (IsRelativeDateFilter != other.IsRelativeDateFilter)
			{
				return false;
			}

			// A null filter matches only a null filter on the other side.
			if ((RelativeDateSlicerFilter == null) ^ (other.RelativeDateSlicerFilter == null))
			{
				return false;
			}

			if (RelativeDateSlicerFilter != null && !RelativeDateSlicerFilter.Equals(other.RelativeDateSlicerFilter))
			{
				return false;
			}
			
			// Matching counts keep the indexed comparison of date filters below in range.
			if (AvailableRelativeDateFilters.Count != other.AvailableRelativeDateFilters.Count)
			{
				return false;
			}

			if (AvailableRelativeDateFilters.Where((vp, i) => !vp.Equals(other.AvailableRelativeDateFilters[i])).Any())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// XOR makes the hash independent of element order. For example, filter values {"A","B"}
		/// and {"B","A"} hash the same even though Equals treats them as different. Null elements
		/// are skipped.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 0;
			hash ^= base.GetHashCode();

			foreach (var filterValue in SlicerFilterValues.Where(filterValue => filterValue != null))
			{
				hash ^= filterValue.GetHashCode();
			}

			foreach(var dateFilter in AvailableRelativeDateFilters.Where(dateFilter => dateFilter != null))
			{
				hash ^= dateFilter.GetHashCode();
			}

			hash ^= HierarchyLevel == null ? 0 : HierarchyLevel.GetHashCode();
			hash ^= Member == null ? 0 : Member.GetHashCode();
			hash ^= IsRelativeDateFilter.GetHashCode();
			hash ^= RelativeDateSlicerFilter == null ? 0 : RelativeDateSlicerFilter.GetHashCode();
			return hash;
		}
	}
}
