/*
 * Describes a performance tile visual: a measure, an optional target measure or fixed target value
 * with a description, and dimension filters applied to the target. Equals checks the tile fields
 * one by one and then defers to the base visual. GetHashCode XORs the same fields with the base
 * hash. TargetDescription takes part in neither.
 */
namespace Telrirex.Services.Shared.Models
{
    #region Using Directives

    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using GartaDex;

    #endregion

    [Obfuscation(Exclude = true)]
    [DataContract(Name = "PerformanceTile", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class PerformanceTile : DataVisualBase
    {
        /// <summary>
        /// Fixes the visual type handed to the base as PerformanceTile.
        /// </summary>
        public PerformanceTile() : base(VisualType.PerformanceTile)
        {
        }

        [DataMember(Name = "measure")]
        public string Measure { get; set; }

        [DataMember(Name = "targetMeasure")]
        public string TargetMeasure { get; set; }

        [DataMember(Name = "targetValue")]
        public double? TargetValue { get; set; }

        [DataMember(Name = "targetDescription")]
        public string TargetDescription { get; set; }

        [DataMember(Name = "targetDimensionFilters")]
        public Collection<CubeDimensionFilter> TargetDimensionFilters
        {
	        // Creates the collection on first read so it is never null, even when deserialization
	        // leaves the backing field unset.
	        get { return myTargetDimensionFilters ?? (myTargetDimensionFilters = new Collection<CubeDimensionFilter>()); }
        }
        private Collection<CubeDimensionFilter> myTargetDimensionFilters = null;

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (PerformanceTile) obj;

            if (Measure != other.Measure)
            {
                return false;
            }

            if (TargetMeasure != other.TargetMeasure)
            {
                return false;
            }

            // Nullable Equals treats two missing target values as equal, and a missing value as
            // unequal to any number.
            if (!TargetValue.Equals(other.TargetValue))
            {
                return false;
            }

            if (TargetDimensionFilters.Count != other.TargetDimensionFilters.Count)
            {
                return false;
            }

            // Filters must match position by position, so the same filters in a different order
            // make two tiles unequal.
            if (TargetDimensionFilters.Where((f, i) => !f.Equals(other.TargetDimensionFilters[i])).Any())
            {
                return false;
            }

            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            var result = 0;
            result ^= Measure != null ? Measure.GetHashCode() : 0;
            result ^= TargetMeasure != null ? TargetMeasure.GetHashCode() : 0;
            result ^= TargetValue.HasValue ? TargetValue.GetHashCode() : 0;

            //this could be null
            foreach (var targetDimensionFilter in TargetDimensionFilters.Where(targetDimensionFilter => targetDimensionFilter != null))
            {
                // XOR makes filter order irrelevant, and two equal filters cancel each other out
                // to zero.
                result ^= targetDimensionFilter.GetHashCode();
            }

            result ^= base.GetHashCode();
            return result;
        }
    }
}
