/*
 * Filters one cube dimension with an ordered list of level names and a tree of level filters,
 * where a node's depth in the tree selects the level it filters. GetStringFilters flattens the
 * tree into one pipe-separated value string per level that has leaf values. After data-contract
 * deserialization, OnDeserialized walks the tree and swaps a plain CubeLevelFilter for a
 * RelativeDateFilter when the first member in its extension data is named relativeDateFilterType.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using GartaDex;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Name = "CubeDimensionFilter", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class CubeDimensionFilter : IExtensibleDataObject
	{
		private Collection<CubeLevelFilter> myLevelFilters;
		private Collection<string> myLevels;

		/// <summary>
		/// An empty dimension, or a null or empty level array, throws ArgumentNullException.
		/// </summary>
		public CubeDimensionFilter(string dimension, string[] levels)
		{
			if (string.IsNullOrEmpty(dimension))
			{
				throw new ArgumentNullException(@"dimension");
			}

			if (levels == null || levels.Length == 0)
			{
				throw new ArgumentNullException(@"levels");
			}

			this.Dimension = dimension;
			this.Levels.AddRange(levels);
		}

		[DataMember(Name = "dimension")]
		public string Dimension { get; private set; }

		[DataMember(Name = "levels")]
		public Collection<string> Levels => this.myLevels ?? (this.myLevels = new Collection<string>());

		[DataMember(Name = "levelFilters")]
		public Collection<CubeLevelFilter> LevelFilters => this.myLevelFilters ?? (this.myLevelFilters = new Collection<CubeLevelFilter>());

		/// <summary>
		/// Keeps data members the contract does not declare. The relative-date conversion relies on
		/// these members being present on each level filter.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			ConvertDeserializedRelativeDimensionFilters(this.LevelFilters);
		}

		/// <summary>
		/// Leaf values found at depth i are grouped under Levels[i]. For example, with levels
		/// [Year, Month] and filters 2020 (children Jan, Feb) and 2021 (no children), Year gets
		/// only the quoted 2021, because 2020 has children and is not written itself, and Month
		/// gets the quoted Jan and Feb joined by "|". When hierarchyLevelName is given, only the
		/// depth-0 string is returned, under that name.
		/// </summary>
		public IEnumerable<StringFilterPair> GetStringFilters(string hierarchyLevelName = "")
		{
			var filters = new List<StringFilterPair>();
			// Holds one builder per level. A slot stays null when no leaf sits at that depth, and
			// that level then yields no pair.
			var filterValues = new StringBuilder[Levels.Count];
			BuildFilterValue(LevelFilters, filterValues, 0);

			if (string.IsNullOrWhiteSpace(hierarchyLevelName))
			{
				for (int i = 0; i < Levels.Count; i++)
				{
					if (filterValues[i] != null)
					{
						filters.Add(new StringFilterPair(Levels[i], filterValues[i].ToString()));
					}
				}
			}
			else if (filterValues.Length > 0 && filterValues[0] != null)
			{
				filters.Add(new StringFilterPair(hierarchyLevelName, filterValues[0].ToString()));
			}

			return filters;
		}

		/// <summary>
		/// Only leaf nodes write values; a node with children only hands its depth plus one to the
		/// recursion. The tree's depth must not exceed the number of Levels, or the array index
		/// goes out of range.
		/// </summary>
		private void BuildFilterValue(Collection<CubeLevelFilter> levelFilters, StringBuilder[] filterValues, int index)
		{
			foreach (var item in levelFilters)
			{
				if (item.Children.Count == 0)
				{
					if (filterValues[index] == null)
					{
						filterValues[index] = new StringBuilder();
					}
					else
					{
						filterValues[index].Append("|");
					}

					// Relative date filter values are appended unquoted, and all others go through
					// Quote.
					if (!(item is RelativeDateFilter))
					{
						filterValues[index].Append(item.Value.Quote("'"));
					}
					else
					{
						filterValues[index].Append(item.Value);
					}
				}
				else
				{
					BuildFilterValue(item.Children, filterValues, index + 1);
				}
			}
		}

		/// <summary>
		/// Walks the filters in place, so each replacement keeps its position i. A node that is
		/// already a RelativeDateFilter is neither inspected nor descended into.
		/// </summary>
		private void ConvertDeserializedRelativeDimensionFilters(Collection<CubeLevelFilter> levelFilters)
		{
			for (int i = 0; i < levelFilters.Count; i++)
			{
				var cubeLevelFilter = levelFilters[i];
				if (!(cubeLevelFilter is RelativeDateFilter))
				{
					// Reads the non-public Members list of the filter's ExtensionData through
					// reflection.
					var members = (System.Collections.IList)typeof(ExtensionDataObject)
						.GetProperty("Members", BindingFlags.NonPublic | BindingFlags.Instance)
						.GetValue(cubeLevelFilter.ExtensionData, null);

					if (members != null && members.Count > 0)
					{
						var member = members[0];
						// Only the first unknown member's name is checked.
						var name = (string)member.GetType().GetProperty("Name").GetValue(member);

						if (name == "relativeDateFilterType")
						{
							// Rebuilds the filter as the RelativeDateFilter subtype by serializing
							// it to JSON and reading it back.
							RelativeDateFilter relativeDateFilter =
								JsonUtility.FromJson<RelativeDateFilter>(JsonUtility.ToJson(cubeLevelFilter));
							levelFilters.RemoveAt(i);
							levelFilters.Insert(i, relativeDateFilter);
						}
					}

					ConvertDeserializedRelativeDimensionFilters(cubeLevelFilter.Children);
				}
			}
		}

		public override bool Equals(object obj)
		{
			// Levels and LevelFilters are compared by position. ExtensionData plays no part in
			// equality.
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}

			var other = (CubeDimensionFilter)obj;
			if (this.Dimension != other.Dimension)
			{
				return false;
			}
			if (this.Levels.Count != other.Levels.Count)
			{
				return false;
			}

			if (this.Levels.Where((t, i) => !t.Equals(other.Levels[i])).Any())
			{
				return false;
			}
			if (this.LevelFilters.Count != other.LevelFilters.Count)
			{
				return false;
			}
			if (this.LevelFilters.Where((t, i) => !t.Equals(other.LevelFilters[i])).Any())
			{
				return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			var hash = 0;
			hash ^= this.Dimension.GetHashCode();
			foreach (var level in this.Levels.Where(level => level != null))
			{
				hash ^= level.GetHashCode();
			}
			foreach (var filter in this.LevelFilters.Where(filter => filter != null))
			{
				hash ^= filter.GetHashCode();
			}

			return hash;
		}
	}
}
