/*
 * Holds the chart options shared by the pie, cartesian and bubble option types: axis titles and
 * whether they show, legend placement, and per-member data-label flags. Equality compares these
 * fields and then defers to DataVisualOptions. The hash XORs the same fields.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Name = "ChartOptions", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
	[KnownType(typeof(PieChartOptions))]
	[KnownType(typeof(CartesianChartOptions))]
	[KnownType(typeof(BubbleChartOptions))]
	internal abstract class ChartOptions : DataVisualOptions
	{
		/// <summary>
		/// Created on first access through DataLabels, so the property never returns null. This
		/// also holds for deserialized instances, on which no constructor runs.
		/// </summary>
		private Collection<MemberOption<bool>> myDataLabels;

		[DataMember(Name = "categoryAxisTitle")]
		public string CategoryAxisTitle { get; set; }

		[DataMember(Name = "showCategoryAxisTitle")]
		public bool ShowCategoryAxisTitle { get; set; }

		[DataMember(Name = "valueAxisTitle")]
		public string ValueAxisTitle { get; set; }

		[DataMember(Name = "showValueAxisTitle")]
		public bool ShowValueAxisTitle { get; set; }

		[DataMember(Name = "legendPlacement")]
		public LegendPlacement LegendPlacement { get; set; }

		[DataMember(Name = "dataLabels")]
		public Collection<MemberOption<bool>> DataLabels => this.myDataLabels ?? (this.myDataLabels = new Collection<MemberOption<bool>>());

		public override bool Equals(object obj)
		{
			// The runtime types must match exactly. A PieChartOptions never equals a
			// CartesianChartOptions, even when every compared value is the same.
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}

			var other = (ChartOptions)obj;
			if (this.CategoryAxisTitle != other.CategoryAxisTitle)
			{
				return false;
			}

			if (this.ShowCategoryAxisTitle != other.ShowCategoryAxisTitle)
			{
				return false;
			}

			if (this.ValueAxisTitle != other.ValueAxisTitle)
			{
				return false;
			}

			if (this.ShowValueAxisTitle != other.ShowValueAxisTitle)
			{
				return false;
			}

			if (this.LegendPlacement != other.LegendPlacement)
			{
				return false;
			}
			if (this.DataLabels.Count != other.DataLabels.Count)
			{
				return false;
			}

			// Data labels are compared by position, so the same labels in a different order make
			// the options unequal.
			if (this.DataLabels.Where((d, i) => !d.Equals(other.DataLabels[i])).Any())
			{
				return false;
			}

			return base.Equals(other);
		}

		public override int GetHashCode()
		{
			var hash = 0;
			hash ^= base.GetHashCode();
			hash ^= this.CategoryAxisTitle == null ? 0 : this.CategoryAxisTitle.GetHashCode();
			hash ^= this.ShowCategoryAxisTitle.GetHashCode();
			hash ^= this.ValueAxisTitle == null ? 0 : this.ValueAxisTitle.GetHashCode();
			hash ^= this.ShowValueAxisTitle.GetHashCode();
			hash ^= this.LegendPlacement.GetHashCode();
			// XOR ignores order, so reordered labels hash the same. This is consistent with
			// Equals, because equal options still always get equal hashes.
			foreach (var dataLabel in DataLabels.Where(dataLabel => dataLabel != null))
			{
				hash ^= dataLabel.GetHashCode();
			}

			return hash;
		}

		public override string ToString()
		{
			// Renders the options as JSON through JsonUtility.
			return JsonUtility.ToJson(this);
		}
	}
}
