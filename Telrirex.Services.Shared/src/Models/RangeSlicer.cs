/*
 * Models a range slicer as a chart whose visual type is always reported as RangeSlicer. It carries
 * the filter values it applies, the selected start and end positions, and the last dimension and
 * category count. Equality first defers to the chart base and then compares the slicer fields. The
 * hash XORs the same values.
 */
namespace Telrirex.Services.Shared.Models
{
    #region Using Directives

    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    #endregion

    [Obfuscation(Exclude = true)]
    [DataContract(Name = "RangeSlicer", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class RangeSlicer : ChartBase
    {
	    /// <summary>
	    /// Without an explicit chart type, the slicer is drawn as an area chart.
	    /// </summary>
	    public RangeSlicer() : base(ChartType.AreaChart)
        { }

        public RangeSlicer(ChartType chartType)
            : base(chartType)
        { }

        [DataMember(Name = "visualType")]
        public override VisualType VisualType
        {
            // Returns RangeSlicer whatever chart type was passed to the constructor, so the chart
            // type and the visual type vary independently.
            get { return VisualType.RangeSlicer; }
        }

	    public Collection<string> SlicerFilterValues
	    {
		    // The public property has no setter and is not itself serialized. The serialized field
		    // behind it may be left null by deserialization, and this getter then substitutes an
		    // empty collection so comparison and hashing never meet null.
		    get { return mySlicerFilterValues ?? (mySlicerFilterValues = new Collection<string>()); }
	    }
	    [DataMember(Name = "slicerFilterValues")]
	    //not the best, but at least it can be overwritten
	    private Collection<string> mySlicerFilterValues = null;

	    [DataMember(Name = "selectionStart")]
        public int SelectionStart { get; set; }

        [DataMember(Name = "selectionEnd")]
        public int SelectionEnd { get; set; }

        [DataMember(Name = "lastDimension")]
        public string LastDimension { get; set; }

        [DataMember(Name = "lastCategoryCount")]
        public int LastCategoryCount { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var compare = (RangeSlicer) obj;

            if (!base.Equals(compare))
            {
                return false;
            }

            // SequenceEqual compares values in order using default string equality, so both order
            // and count matter.
            if (!SlicerFilterValues.SequenceEqual(compare.SlicerFilterValues))
            {
                return false;
            }

            if (!SelectionStart.Equals(compare.SelectionStart))
            {
                return false;
            }

            if (!SelectionEnd.Equals(compare.SelectionEnd))
            {
                return false;
            }

            if (LastDimension == null ^ compare.LastDimension == null)
            {
                return false;
            }

            // compare manually because last dimension can be null
            if (LastDimension == null ^ compare.LastDimension == null)
            {
                return false;
            }
            
            // Once both sides are known to be null or both non-null, string Equals handles the
            // remaining case; two null dimensions count as equal.
            if (LastDimension != null && !LastDimension.Equals(compare.LastDimension))
            {
                return false;
            }

            if (!LastCategoryCount.Equals(compare.LastCategoryCount))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            int result = 0;
            result ^= base.GetHashCode();

            //filter value list could be null due to legacy code
            foreach (var filterValue in SlicerFilterValues.Where(filterValue => filterValue != null))
            {
                // Null values are skipped in the hash while still counting in SequenceEqual above,
                // and equal values appearing twice cancel under XOR.
                result ^= filterValue.GetHashCode();
            }

            result ^= SelectionStart.GetHashCode();
            result ^= SelectionEnd.GetHashCode();
            result ^= (LastDimension == null) ? 0 : LastDimension.GetHashCode();
            result ^= LastCategoryCount.GetHashCode();
            return result;
        }
    }
}
