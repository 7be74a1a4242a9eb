/*
 * Serializable display and linking options for a slicer: selection and search toggles, whether it
 * drives all charts, the page's charts or a named list of chart associations, and its layout. The
 * association list is created on first read, so it is never null. Equals compares each of these
 * options, compares the association list element by element in order, and then defers to the base
 * options. GetHashCode XORs the same values.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Namespace = Constants.TelrirexServiceSchemaNamespace, Name = "SlicerOptions")]
	internal class SlicerOptions : DataVisualOptions
	{
		[DataMember(Name = "allowMultiSelect")]
		public bool AllowMultiSelect { get; set; }

		[DataMember(Name = "showSearchBox")]
		public bool ShowSearchBox { get; set; }

		[DataMember(Name = "associateAllCharts")]
		public bool AssociateAllCharts { get; set; }

		[DataMember(Name = "associatePageCharts")]
		public bool AssociatePageCharts { get; set; }

		private Collection<string> myChartAssociations;

		[DataMember(Name = "displayType")]
		public SlicerDisplayType DisplayType { get; set; }

		[DataMember(Name = "columnDisplayCount")]
		public int ColumnDisplayCount { get; set; }

		[DataMember(Name = "chartAssociations")]
		public Collection<string> ChartAssociations
		{
			get { return myChartAssociations ?? (myChartAssociations = new Collection<string>()); }
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			var other = (SlicerOptions) obj;

			if (AllowMultiSelect != other.AllowMultiSelect)
			{
				return false;
			}

			if (ShowSearchBox != other.ShowSearchBox)
			{
				return false;
			}

			if (AssociateAllCharts != other.AssociateAllCharts)
			{
				return false;
			}

			if (AssociatePageCharts != other.AssociatePageCharts)
			{
				return false;
			}

			// Matching counts keep other.ChartAssociations[i] in range for the indexed comparison
			// below.
			if (ChartAssociations.Count != other.ChartAssociations.Count)
			{
				return false;
			}

			if (ChartAssociations.Where((n, i) => !n.Equals(other.ChartAssociations[i])).Any())
			{
				return false;
			}

			if (DisplayType != other.DisplayType)
			{
				return false;
			}

			if (ColumnDisplayCount != other.ColumnDisplayCount)
			{
				return false;
			}

			// The base comparison runs last, after all of this class's own field checks have
			// passed.
			return base.Equals(other);
		}

		public override int GetHashCode()
		{
			int hash = 0;
			hash ^= base.GetHashCode();
			hash ^= AllowMultiSelect.GetHashCode();
			hash ^= ShowSearchBox.GetHashCode();
			hash ^= AssociateAllCharts.GetHashCode();
			hash ^= AssociatePageCharts.GetHashCode();
			// Null associations are skipped, and the XOR result does not depend on the order of
			// the list.
			foreach (var association in ChartAssociations.Where(association => association != null))
			{
				hash ^= association.GetHashCode();
			}
			hash ^= DisplayType.GetHashCode();
			hash ^= ColumnDisplayCount.GetHashCode();

			return hash;
		}
	}
}
