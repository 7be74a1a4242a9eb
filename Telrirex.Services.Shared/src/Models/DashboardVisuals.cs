/*
 * Declares data-contract models for dashboard visuals: a data grid, a bubble chart and its
 * options, an empty grid options type, and one indicator band of a performance tile. Collection
 * members are created empty on first read, so equality and hashing never meet a null list. The
 * derived visuals' Equals defers to the base Equals first and only then casts obj to its own type,
 * comparing lists in order with SequenceEqual and scalars with ==. GetHashCode XORs the base hash
 * with the hashes of the non-null members, so values that Equals calls equal also hash equal.
 */
namespace Telrirex.Services.Shared.Models
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// A tabular visual: member columns, grouping members and the sort of the member columns.
    /// Lists are compared in order.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "DataGrid", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class DataGrid : DataVisualBase
    {
        public DataGrid() : base(VisualType.DataGrid)
        {
        }

        private Collection<string> myMembers;
        [DataMember(Name = "members")]
        public Collection<string> Members => myMembers ?? (myMembers = new Collection<string>());

        private Collection<string> myGroups;
        [DataMember(Name = "groups")]
        public Collection<string> Groups => myGroups ?? (myGroups = new Collection<string>());

        private Collection<SortMember> myMemberSortMembers;
        [DataMember(Name = "memberSortMembers")]
        public Collection<SortMember> MemberSortMembers => myMemberSortMembers ?? (myMemberSortMembers = new Collection<SortMember>());

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj)) return false;

            // base.Equals has already returned true, so obj is treated as a DataGrid; all three
            // lists must match element by element in the same order, e.g. members [A, B] and [B,
            // A] are not equal.
            var other = (DataGrid)obj;
            return Members.SequenceEqual(other.Members) && Groups.SequenceEqual(other.Groups) && MemberSortMembers.SequenceEqual(other.MemberSortMembers);
        }

        public override int GetHashCode()
        {
            var hash = base.GetHashCode();
            // Members and Groups are folded in together and null entries are skipped; because XOR
            // ignores order, [A, B] and [B, A] hash alike although Equals tells them apart, and a
            // value present twice cancels itself out.
            foreach (var member in Members.Concat(Groups).Where(m => m != null)) hash ^= member.GetHashCode();
            foreach (var sortMember in MemberSortMembers.Where(s => s != null)) hash ^= sortMember.GetHashCode();
            return hash;
        }
    }

    /// <summary>
    /// Adds no members; the derived type exists so the contract name DataGridOptions appears on the
    /// wire.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "DataGridOptions", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class DataGridOptions : DataVisualOptions
    {}

    /// <summary>
    /// A chart whose bubbles are placed by the value and secondary value axes and sized by
    /// BubbleSizeMember, optionally grouped by GroupByMember.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "BubbleChart", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class BubbleChart : ChartBase
    {
        public BubbleChart() : base(ChartType.BubbleChart)
        {
        }

        private Collection<string> mySecondaryValueAxisMembers;
        [DataMember(Name = "secondaryValueAxis")]
        public Collection<string> SecondaryValueAxisMembers => mySecondaryValueAxisMembers ?? (mySecondaryValueAxisMembers = new Collection<string>());

        [DataMember(Name = "bubbleSizeMember")]
        public string BubbleSizeMember { get; set; }

        [DataMember(Name = "groupByMember")]
        public string GroupByMember { get; set; }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj)) return false;

            var other = (BubbleChart)obj;
            // The two single members compare with string ==, which is ordinal and case-sensitive
            // and treats two nulls as equal.
            return SecondaryValueAxisMembers.SequenceEqual(other.SecondaryValueAxisMembers)
                && BubbleSizeMember == other.BubbleSizeMember && GroupByMember == other.GroupByMember;
        }

        public override int GetHashCode()
        {
            var hash = base.GetHashCode();
            foreach (var member in SecondaryValueAxisMembers.Where(m => m != null)) hash ^= member.GetHashCode();
            // A null member adds 0 to the hash, in line with Equals treating two nulls as equal.
            hash ^= BubbleSizeMember?.GetHashCode() ?? 0;
            hash ^= GroupByMember?.GetHashCode() ?? 0;
            return hash;
        }
    }

    /// <summary>
    /// Display options of a bubble chart: title and visibility of the secondary value axis, bubble
    /// colouring, label rotation of both axes and a single trend line; equality checks each of
    /// these after the base options match.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "BubbleChartOptions", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class BubbleChartOptions : ChartOptions
    {
        [DataMember(Name = "secondaryValueAxisTitle")]
        public string SecondaryValueAxisTitle { get; set; }

        [DataMember(Name = "showSecondaryValueAxisTitle")]
        public bool ShowSecondaryValueAxisTitle { get; set; }

        [DataMember(Name = "enableBubbleColoring")]
        public bool EnableBubbleColoring { get; set; }

        [DataMember(Name = "xAxisLabelRotation")]
        public AxisRotation XAxisLabelRotation { get; set; }

        [DataMember(Name = "yAxisLabelRotation")]
        public AxisRotation YAxisLabelRotation { get; set; }

        /// <summary>
        /// Bubble charts have one trend line for the whole chart, not one per member.
        /// </summary>
        [DataMember(Name = "trendLine")]
        public bool TrendLine { get; set; }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj)) return false;

            var other = (BubbleChartOptions)obj;
            return SecondaryValueAxisTitle == other.SecondaryValueAxisTitle && ShowSecondaryValueAxisTitle == other.ShowSecondaryValueAxisTitle
                && EnableBubbleColoring == other.EnableBubbleColoring && XAxisLabelRotation == other.XAxisLabelRotation
                && YAxisLabelRotation == other.YAxisLabelRotation && TrendLine == other.TrendLine;
        }

        public override int GetHashCode()
        {
            // Each field is XORed into the base hash, a null title adding 0.
            return base.GetHashCode() ^ (SecondaryValueAxisTitle?.GetHashCode() ?? 0) ^ ShowSecondaryValueAxisTitle.GetHashCode()
                ^ EnableBubbleColoring.GetHashCode() ^ XAxisLabelRotation.GetHashCode() ^ YAxisLabelRotation.GetHashCode() ^ TrendLine.GetHashCode();
        }
    }

    /// <summary>
    /// One band of a performance tile: values past Threshold show Icon in these colours.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "IndicatorRange", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class IndicatorRange : IExtensibleDataObject
    {
        [DataMember(Name = "icon")]
        public string Icon { get; set; }

        [DataMember(Name = "fontColor")]
        public string FontColor { get; set; }

        [DataMember(Name = "backgroundColor")]
        public string BackgroundColor { get; set; }

        [DataMember(Name = "threshold")]
        public double Threshold { get; set; }

        /// <summary>
        /// ExtensionData keeps unknown members across a round trip and takes no part in Equals or
        /// GetHashCode.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        public override bool Equals(object obj)
        {
            // The pattern test makes null and other types unequal; Threshold uses double.Equals
            // rather than ==, so two NaN thresholds count as equal.
            return obj is IndicatorRange other && Icon == other.Icon && FontColor == other.FontColor
                && BackgroundColor == other.BackgroundColor && Threshold.Equals(other.Threshold);
        }

        public override int GetHashCode()
        {
            return (Icon?.GetHashCode() ?? 0) ^ (FontColor?.GetHashCode() ?? 0) ^ (BackgroundColor?.GetHashCode() ?? 0) ^ Threshold.GetHashCode();
        }
    }
}
