/*
 * Holds a chart visual's settings: a chart type, ordered lists of category-axis, value-axis and
 * hierarchy display-level member names, and an optional hierarchy level member, all exchanged
 * through data-contract serialization. The getters create the collections lazily, so callers fill
 * a new or deserialized chart by adding to them. Equals compares these values and the inherited
 * DataVisualOptions, then defers to the base class. GetHashCode XORs the same values so that equal
 * charts hash alike.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
    /// <summary>
    /// The known types let a serialized ChartBase reference deserialize as a RangeSlicer or
    /// BubbleChart when the payload holds one.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [KnownType(typeof(RangeSlicer))]
    [KnownType(typeof(BubbleChart))]
    [DataContract(Name = "ChartBase", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class ChartBase : DataVisualBase
    {
        /// <summary>
        /// A chart created without arguments is a pie chart.
        /// </summary>
        public ChartBase() : this(ChartType.PieChart)
        {
        }

        public ChartBase(ChartType chartType) : base(VisualType.Chart)
        {
            ChartType = chartType;
        }


        
        [DataMember(Name = "chartType")]
        public ChartType ChartType { get; private set; }

        /// <summary>
        /// Stays null until first read; the getter then stores an empty collection, so callers
        /// never see null, even after deserialization, which runs no constructor.
        /// </summary>
        private Collection<string> myCategoryAxisMembers;
        [DataMember(Name = "categoryAxis")]
        public Collection<string> CategoryAxisMembers
        {
            get
            {
                return myCategoryAxisMembers ?? (myCategoryAxisMembers = new Collection<string>());
            }
        }

        private Collection<string> myValueAxisMembers;
        [DataMember(Name = "valueAxis")]
        public Collection<string> ValueAxisMembers
        {
            get
            {
                return myValueAxisMembers ?? (myValueAxisMembers = new Collection<string>());
            }
        }

        [DataMember(Name = "hierarchyLevelMember", IsRequired = false)]
        public string HierarchyLevelMember { get; set; }

        private Collection<string> myHierarchyDisplayLevels;
        [DataMember(Name = "hierarchyDisplayLevels", IsRequired = false)]
        public Collection<string> HierarchyDisplayLevels
        {
            get
            {
                return myHierarchyDisplayLevels ??
                       (myHierarchyDisplayLevels = new Collection<string>());
            }
        }
        /// <summary>
        /// Charts are equal only when their runtime types match, so a chart never equals a subclass
        /// instance that holds the same data.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;

            var other = (ChartBase)obj;

            if (ChartType != other.ChartType) return false;
            if (CategoryAxisMembers.Count != other.CategoryAxisMembers.Count) return false;
            // Names are compared by index, so the same names in a different order make charts
            // unequal; the count check above keeps each index inside the other list.
            if (CategoryAxisMembers.Where((m, i) => !m.Equals(other.CategoryAxisMembers[i])).Any()) return false;
            if (ValueAxisMembers.Count != other.ValueAxisMembers.Count) return false;
            if (ValueAxisMembers.Where((m, i) => !m.Equals(other.ValueAxisMembers[i])).Any()) return false;
            // XOR of the two null tests is true when exactly one chart has options, which means
            // unequal; when both are null the following check is skipped.
            if (DataVisualOptions == null ^ other.DataVisualOptions == null) return false;
            if (DataVisualOptions != null && !DataVisualOptions.Equals(other.DataVisualOptions)) return false;

            if (HierarchyLevelMember != other.HierarchyLevelMember) return false;
            if (HierarchyDisplayLevels.Count != other.HierarchyDisplayLevels.Count) return false;
            if (HierarchyDisplayLevels.Where((m, i) => !m.Equals(other.HierarchyDisplayLevels[i])).Any()) return false;
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            // we assume there cant be duplicates in collections
            // otherwise we might get two objects with same hash code which are unequal
            var result = 0;

            result ^= base.GetHashCode();
            result ^= ChartType.GetHashCode();

            // XOR ignores order, so lists that differ only in order hash alike, while Equals still
            // tells them apart; null entries add nothing.
            foreach (var member in CategoryAxisMembers)
            {
                if (member != null)
                    result ^= member.GetHashCode();
            }
            foreach (var member in ValueAxisMembers)
            {
                if (member != null)
                    result ^= member.GetHashCode();
            }
            result ^= HierarchyLevelMember == null ? 0 : HierarchyLevelMember.GetHashCode();
            foreach (var member in HierarchyDisplayLevels)
            {
                if (member != null)
                    result ^= member.GetHashCode();
            }
            result ^= DataVisualOptions == null ? 0 : DataVisualOptions.GetHashCode();
            return result;
        }

    }
}
