/*
 * Holds cartesian chart settings as a data contract on top of ChartOptions: a stacked flag, the
 * x-axis label rotation, a secondary value-axis title with its show flag, and three member-option
 * lists for trend lines, secondary axes and per-member chart types. The lists have no setters and
 * are created on first read, so every reader, including Equals and GetHashCode, gets a non-null
 * collection. Equals requires the exact runtime type and passes the base check, then compares
 * local fields and walks each list by index. GetHashCode combines the base hash, the scalar fields
 * and every non-null list item with XOR.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Services.Shared.Models
{
    /// <summary>
    /// Cartesian chart settings layered on the base ChartOptions comparison.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [KnownType(typeof(RangeSlicerOptions))]
    [DataContract(Name = "CartesianChartOptions", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class CartesianChartOptions : ChartOptions
    {
        #region Properties
        #region Public Properties
        [DataMember(Name = "stacked")]
        public bool Stacked { get; set; }

        [DataMember(Name = "xAxisLabelRotation")]
        public AxisRotation XAxisLabelRotation { get; set; }

        private Collection<MemberOption<bool>> myTrendLines;
        [DataMember(Name = "trendLines")]
        public Collection<MemberOption<bool>> TrendLines
        {
            // The getter stores the new list in the field, so later reads and additions go to the
            // same instance.
            get { return myTrendLines ?? (myTrendLines = new Collection<MemberOption<bool>>()); }
        }

        private Collection<MemberOption<bool>> mySecondaryAxes;
        [DataMember(Name = "secondaryAxes")]
        public Collection<MemberOption<bool>> SecondaryAxes
        {
            get { return mySecondaryAxes ?? (mySecondaryAxes = new Collection<MemberOption<bool>>()); }
        }

        private Collection<MemberOption<ChartType>> myChartTypes;
        [DataMember(Name = "chartTypes")]
        public Collection<MemberOption<ChartType>> ChartTypes
        {
            get { return myChartTypes ?? (myChartTypes = new Collection<MemberOption<ChartType>>()); }
        }

        [DataMember(Name = "secondaryValueAxisTitle")]
        public string SecondaryValueAxisTitle { get; set; }

        [DataMember(Name = "showSecondaryValueAxisTitle")]
        public bool ShowSecondaryValueAxisTitle { get; set; }
        #endregion
        #endregion

        #region Methods
        #region Public Methods
        /// <summary>
        /// The three member-option lists must match item by item in order, unlike the
        /// order-insensitive collections in other models.
        /// </summary>
        public override bool Equals(Object obj)
        {
            // ReSharper disable ImplicitlyCapturedClosure
            if (obj == null || GetType() != obj.GetType()) return false;
            // The base comparison runs first, so base-class fields decide before any local field
            // is checked.
            if (!base.Equals(obj)) return false;

            // The cast cannot fail here, because the GetType check above already requires the same
            // runtime type.
            var other = (CartesianChartOptions)obj;

            if (Stacked != other.Stacked) return false;
            // The static Equals handles a null on either side before it calls the instance
            // comparison.
            if (!Equals(XAxisLabelRotation, other.XAxisLabelRotation)) return false;
            // Checking counts first keeps index i within range for the other list in the loop
            // below.
            if (TrendLines.Count != other.TrendLines.Count) return false;

            for (var i = 0; i < TrendLines.Count; i++)
            {
                if (!TrendLines[i].Equals(other.TrendLines[i]))
                    return false;
            }

            if (SecondaryAxes.Count != other.SecondaryAxes.Count) return false;
            for (var i = 0; i < SecondaryAxes.Count; i++)
            {
                if (!SecondaryAxes[i].Equals(other.SecondaryAxes[i]))
                    return false;
            }
            if (ChartTypes.Count != other.ChartTypes.Count) return false;
            for (var i = 0; i < ChartTypes.Count; i++)
            {
                if (!ChartTypes[i].Equals(other.ChartTypes[i]))
                    return false;
            }
            // String inequality compares by value, and two null titles count as equal.
            if (SecondaryValueAxisTitle != other.SecondaryValueAxisTitle) return false;
            if (ShowSecondaryValueAxisTitle != other.ShowSecondaryValueAxisTitle) return false;

            return true;
            // ReSharper restore ImplicitlyCapturedClosure
        }
        #endregion
        #region Internal Methods
        /// <summary>
        /// The hash ignores list order, which stays consistent with Equals because Equals is
        /// stricter.
        /// </summary>
        public override int GetHashCode()
        {
            // Starting from 0 and XORing each part means list order has no effect, so [a, b] and
            // [b, a] give the same hash. A value that appears twice cancels out: [a, a]
            // contributes 0, the same as an empty list.
            var hashCode = 0;

            hashCode ^= base.GetHashCode();
            hashCode ^= Stacked.GetHashCode();
            // A null title adds 0, so a null title leaves the hash unchanged.
            hashCode ^= SecondaryValueAxisTitle == null ? 0 : SecondaryValueAxisTitle.GetHashCode();
            hashCode ^= ShowSecondaryValueAxisTitle.GetHashCode();
            // ReSharper disable ImplicitlyCapturedClosure
            TrendLines.ForEach(trendLine => { if(trendLine != null) hashCode ^= trendLine.GetHashCode(); });
            // Null items are skipped, so a list holding only nulls hashes the same as an empty
            // list.
            SecondaryAxes.ForEach(axis => { if (axis != null) hashCode ^= axis.GetHashCode(); });
            ChartTypes.ForEach(type => { if (type != null) hashCode ^= type.GetHashCode(); });
            // ReSharper restore ImplicitlyCapturedClosure

            return hashCode;
        }
        #endregion
        #endregion
    }
}
