/*
 * Holds display settings for a performance tile: which parts are shown, a font size per text
 * element, indicator ranges, how the target value is displayed and the threshold type. Equals
 * compares each of these in turn and stops at the first difference. Only when all of them match
 * does it ask the base options class. GetHashCode XORs the same fields with the base hash, and
 * ToString renders the object as JSON through the shared utility.
 */
namespace Telrirex.Services.Shared.Models
{
    #region Using Directives

    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using GartaDex;

    #endregion

    [Obfuscation(Exclude = true)]
    [DataContract(Name = "PerformanceTileOptions", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class PerformanceTileOptions : DataVisualOptions
    {
        [DataMember(Name = "showMeasure")]
        public bool ShowMeasure { get; set; }

        [DataMember(Name = "showTargetDescription")]
        public bool ShowTargetDescription { get; set; }

        [DataMember(Name = "showTargetValue")]
        public bool ShowTargetValue { get; set; }

        [DataMember(Name = "titleFontSize")]
        public int TitleFontSize { get; set; }

        [DataMember(Name = "measureFontSize")]
        public int MeasureFontSize { get; set; }

        [DataMember(Name = "targetDescriptionFontSize")]
        public int TargetDescriptionFontSize { get; set; }

        [DataMember(Name = "targetValueFontSize")]
        public int TargetValueFontSize { get; set; }

        [DataMember(Name = "indicatorRanges")]
        public Collection<IndicatorRange> IndicatorRanges
        {
            // Lazily creates the range list so callers and the comparison code can use it without
            // null checks. There is no setter, so ranges are changed by adding to or clearing this
            // collection.
            get { return myIndicatorRanges ?? (myIndicatorRanges = new Collection<IndicatorRange>()); }
        }

        [DataMember(Name = "targetValueDisplayType")]
        public TargetValueDisplayType TargetValueDisplayType { get; set; }

        [DataMember(Name = "thresholdType")]
        public ThresholdType ThresholdType { get; set; }

        private Collection<IndicatorRange> myIndicatorRanges = null;

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (PerformanceTileOptions) obj;

            if (ShowMeasure != other.ShowMeasure)
            {
                return false;
            }

            if (ShowTargetDescription != other.ShowTargetDescription)
            {
                return false;
            }

            if (ShowTargetValue != other.ShowTargetValue)
            {
                return false;
            }

            if (TitleFontSize != other.TitleFontSize)
            {
                return false;
            }

            if (MeasureFontSize != other.MeasureFontSize)
            {
                return false;
            }

            if (TargetDescriptionFontSize != other.TargetDescriptionFontSize)
            {
                return false;
            }

            if (TargetValueFontSize != other.TargetValueFontSize)
            {
                return false;
            }

            // The count check keeps the indexed lookup below in range: other.IndicatorRanges[i]
            // exists for every i of this collection.
            if (IndicatorRanges.Count != other.IndicatorRanges.Count)
            {
                return false;
            }

            // Ranges are compared in order, so the same ranges in a different order count as
            // different.
            if (IndicatorRanges.Where((t, i) => !t.Equals(other.IndicatorRanges[i])).Any())
            {
                return false;
            }

            if (this.ThresholdType != other.ThresholdType)
            {
                return false;
            }

            if (this.TargetValueDisplayType != other.TargetValueDisplayType)
            {
                return false;
            }

            // The base comparison runs last, after all the local fields have matched.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            var hashCode = 0;
            hashCode ^= base.GetHashCode();
            // XOR of booleans can cancel: with ShowMeasure and ShowTargetDescription both true,
            // their hash codes of 1 XOR to 0, the same result as when both are false.
            hashCode ^= ShowMeasure.GetHashCode();
            hashCode ^= ShowTargetDescription.GetHashCode();
            hashCode ^= ShowTargetValue.GetHashCode();
            hashCode ^= TitleFontSize.GetHashCode();
            hashCode ^= MeasureFontSize.GetHashCode();
            hashCode ^= TargetDescriptionFontSize.GetHashCode();
            hashCode ^= TargetValueFontSize.GetHashCode();
            hashCode ^= this.TargetValueDisplayType.GetHashCode();

            foreach (var indicatorRange in IndicatorRanges)
            {
                // Null ranges contribute 0, equal ranges cancel in pairs, and the order of the
                // ranges does not affect the result.
                hashCode ^= indicatorRange == null ? 0 : indicatorRange.GetHashCode();
            }
            hashCode ^= this.ThresholdType.GetHashCode();

            return hashCode;
        }

        public override string ToString()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
