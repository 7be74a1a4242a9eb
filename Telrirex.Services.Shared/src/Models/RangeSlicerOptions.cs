/*
 * Adds chart association settings to cartesian chart options: flags to associate all charts or
 * only the charts on the page, plus an explicit list of associated chart names. Equals and
 * GetHashCode cover these three members and then combine them with the base options.
 */
namespace Telrirex.Services.Shared.Models
{
    #region Using Directives

    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    #endregion

    [Obfuscation(Exclude = true)]
    [DataContract(Name = "RangeSlicerOptions", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class RangeSlicerOptions : CartesianChartOptions
    {
        [DataMember(Name = "associateAllCharts")]
        public bool AssociateAllCharts { get; set; }

        [DataMember(Name = "associatePageCharts")]
        public bool AssociatePageCharts { get; set; }

        private Collection<string> myChartAssociations = null;
        [DataMember(Name = "chartAssociations")]
        public Collection<string> ChartAssociations
        {
            get
            { 
                // Creates the list on first access so the comparison code never meets a null
                // collection, including when deserialization leaves the field unset.
                return myChartAssociations ?? (myChartAssociations = new Collection<string>());
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (RangeSlicerOptions) obj;

            if (AssociateAllCharts != other.AssociateAllCharts)
            {
                return false;
            }

            if (AssociatePageCharts != other.AssociatePageCharts)
            {
                return false;
            }

            if (ChartAssociations.Count != other.ChartAssociations.Count)
            {
                return false;
            }

            // Associations must match position by position, so a reordered list compares unequal
            // even though it hashes the same.
            if (ChartAssociations.Where((n, i) => !n.Equals(other.ChartAssociations[i])).Any())
            {
                return false;
            }

            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            var hashCode = 0;
            hashCode ^= base.GetHashCode();
            hashCode ^= AssociateAllCharts.GetHashCode();
            hashCode ^= AssociatePageCharts.GetHashCode();

            // Null entries are skipped, so they add nothing to the hash.
            foreach (var n in ChartAssociations.Where(association => association != null))
            {
                hashCode ^= n.GetHashCode();
            }

            return hashCode;
        }
    }
}
