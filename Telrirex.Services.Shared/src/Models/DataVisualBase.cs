/*
 * Base for data-bound visuals. It holds measure and dimension filters, a measure sort member,
 * dimension sort members, a query limit and visual options. Equals first checks the VisualBase
 * part, then compares the collections by position and each nullable member by presence and then by
 * value. The hash XORs the base hash, the filters and the sort members. DataVisualOptions is part
 * of neither equality nor the hash.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Name = "DataVisualBase", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
	[KnownType(typeof(ChartBase))]
	[KnownType(typeof(DataGrid))]
	[KnownType(typeof(PerformanceTile))]
	[KnownType(typeof(Slicer))]
	internal abstract class DataVisualBase : VisualBase
	{
		/// <summary>
		/// These collections are created on first access through their properties, so the getters
		/// never return null.
		/// </summary>
		private Collection<CubeMeasureFilter> myMeasureFilters;
		private Collection<CubeDimensionFilter> myDimensionFilters;
		private Collection<SortMember> myDimensionSortMembers;

		[DataMember(Name = "measureFilters")]
		public Collection<CubeMeasureFilter> MeasureFilters => this.myMeasureFilters ?? (this.myMeasureFilters = new Collection<CubeMeasureFilter>());

		[DataMember(Name = "dimensionFilters")]
		public Collection<CubeDimensionFilter> DimensionFilters => this.myDimensionFilters ?? (this.myDimensionFilters = new Collection<CubeDimensionFilter>());

		[DataMember(Name = "measureSortMember")]
		public SortMember MeasureSortMember { get; set; }

		[DataMember(Name = "limit")]
		public QueryLimit Limit { get; set; }

		[DataMember(Name = "dimensionSortMembers")]
		public Collection<SortMember> DimensionSortMembers => this.myDimensionSortMembers ?? (this.myDimensionSortMembers = new Collection<SortMember>());

		[DataMember(Name = "options")]
		public DataVisualOptions DataVisualOptions { get; set; }

		/// <summary>
		/// Hands the visual type to VisualBase.
		/// </summary>
		public DataVisualBase(VisualType type) : base(type)
		{
		}

		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}

			var other = (DataVisualBase)obj;
			if (!base.Equals(other))
			{
				return false;
			}

			if (this.MeasureFilters.Count != other.MeasureFilters.Count)
			{
				return false;
			}

			if (this.MeasureFilters.Where((f, i) => !f.Equals(other.MeasureFilters[i])).Any())
			{
				return false;
			}

			if (this.DimensionFilters.Count != other.DimensionFilters.Count)
			{
				return false;
			}

			if (this.DimensionFilters.Where((f, i) => !f.Equals(other.DimensionFilters[i])).Any())
			{
				return false;
			}

			// The XOR is true when exactly one side is null, which makes the objects unequal. When
			// both sides are null, the value check below is skipped.
			if (this.MeasureSortMember == null ^ other.MeasureSortMember == null)
			{
				return false;
			}

			if (this.MeasureSortMember != null && !this.MeasureSortMember.Equals(other.MeasureSortMember))
			{
				return false;
			}

			if (this.DimensionSortMembers.Count != other.DimensionSortMembers.Count)
			{
				return false;
			}

			if (this.DimensionSortMembers.Where((s, i) => !s.Equals(other.DimensionSortMembers[i])).Any())
			{
				return false;
			}

			// Limit follows the same presence check and then value check. It is not part of
			// GetHashCode, which still keeps equal objects hashing equal.
			if (this.Limit == null ^ other.Limit == null)
			{
				return false;
			}

			if (this.Limit != null && !this.Limit.Equals(other.Limit))
			{
				return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			// XOR ignores order, so reordered filters hash the same even though Equals treats them
			// as different.
			var hash = 0;
			hash ^= base.GetHashCode();
			foreach (var measureFilter in this.MeasureFilters.Where(measureFilter => measureFilter != null))
			{
				hash ^= measureFilter.GetHashCode();
			}
			foreach (var dimensionFilter in this.DimensionFilters.Where(dimensionFilter => dimensionFilter != null))
			{
				hash ^= dimensionFilter.GetHashCode();
			}
			hash ^= this.MeasureSortMember == null ? 0 : this.MeasureSortMember.GetHashCode();
			foreach (var sortMember in this.DimensionSortMembers.Where(sortMember => sortMember != null))
			{
				hash ^= sortMember.GetHashCode();
			}

			return hash;
		}
	}
}
