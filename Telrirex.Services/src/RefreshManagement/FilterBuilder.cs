/*
 * Turns slicer selections and dimension filters held on data visuals into string filters on a
 * QueryInfo, and keeps slicer selections in step with query results. ApplySlicerFilters builds a
 * CubeDimensionFilter for each usable slicer, drops the visual's own filter on that dimension, and
 * merges the slicer's string filters into the query. ApplyDimensionFilters,
 * ApplyTargetDimensionFilters and GetLevelFilter first flatten level filter trees whose leaves sit
 * at different depths, then read them. Flattening expands each shallow leaf down to a target depth
 * with child values fetched through the RefreshContext. It changes the CubeLevelFilter trees in
 * place, so every later reader sees the added children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Telrirex.Data;
using Telrirex.Data.Cubes;
using Telrirex.Data.Shared;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using GartaDex;

namespace Telrirex.Services.RefreshManagement
{
    /// <summary>
    /// Holds no state beyond the RefreshContext given at construction; the public static method
    /// needs no instance at all.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class FilterBuilder
    {
        /// <summary>
        /// Label passed to ServiceLogger.LogEnterMethod by each logged method of this class.
        /// </summary>
        private const string ClassName = "RefreshFilterBuilder";

        /// <summary>
        /// Supplies the Fields lookup used to resolve slicer members and the GetLevelValues lookup
        /// used when expanding level filters into children.
        /// </summary>
        private RefreshContext Context
        {
            get;
            set;
        }

        public FilterBuilder(RefreshContext context)
        {
            Context = context;
        }

        /// <summary>
        /// Clears and refills a slicer's selected values from its query results when nothing is
        /// selected, or when a selected value is missing from the results. Visuals that are neither
        /// Slicer nor RangeSlicer are left unchanged.
        /// </summary>
        public static void SynchronizeSlicerFilterValues(DataVisualBase slicer, DataVisualResult slicerResults)
        {
            bool filterResultMismatch = false;
            if (slicer is Slicer)
            {
                filterResultMismatch = SlicerFilterValuesNotInResults(slicer as Slicer, slicerResults.Data);
            }
            else if (slicer is RangeSlicer)
            {
                filterResultMismatch = SlicerFilterValuesNotInResults(slicer as RangeSlicer, slicerResults.Data);
            }

            if (SlicerIsFilteredWithAllItemsSelected(slicer) || filterResultMismatch)
            {
                // dynamic lets one Clear call serve both slicer types; clearing first stops the
                // refill from adding the result values on top of the old selection.
                dynamic theSlicer = slicer;
                theSlicer.SlicerFilterValues.Clear();
                ConvertSlicerResultsToFilters(slicerResults.Data, slicer);
            }
        }

        /// <summary>
        /// Associated slicers must be Slicer or RangeSlicer, since IsSliceCapable and the level
        /// lookup cast to those types. A null sequence adds nothing.
        /// </summary>
        public void ApplySlicerFilters(DataVisualBase dataVisual, QueryInfo queryInfo, IEnumerable<DataVisualBase> associatedSlicers)
        {
            ServiceLogger.LogEnterMethod(ClassName, "ApplySlicerFilters");

            if (associatedSlicers == null)
            {
                return;
            }

            foreach (DataVisualBase associatedSlicer in associatedSlicers)
            {
                if (IsSliceCapable(associatedSlicer))
                {
                    CubeDimensionFilter slicerFilter = GetSlicerFilter(associatedSlicer);

                    if (slicerFilter != null)
                    {
                        // The slicer selection replaces any filter the visual already has on the
                        // same dimension, so the two are never applied together.
                        CubeDimensionFilter cubeDimensionFilter = dataVisual.DimensionFilters.FirstOrDefault(f => f.Dimension == slicerFilter.Dimension);
                        if (cubeDimensionFilter != null)
                        {
                            // Remove matching on dimension
                            dataVisual.DimensionFilters.Remove(cubeDimensionFilter);
                        }

                        Slicer slicer = associatedSlicer as Slicer;
                        // A relative date slicer adds one filter from its own level and value and
                        // skips the per-value filters; the visual's filter on the dimension has
                        // still been removed.
                        if (slicer != null && slicer.IsRelativeDateFilter && slicer.RelativeDateSlicerFilter != null)
                        {
                            queryInfo.StringFilters.Add(new StringFilterPair(slicer.RelativeDateSlicerFilter.Level, slicer.RelativeDateSlicerFilter.Value, false, false));
                        }
                        else
                        {
                            RangeSlicer rangeSlicer = associatedSlicer as RangeSlicer;
                            // A RangeSlicer reads HierarchyLevelMember; any other visual is cast
                            // to Slicer and reads HierarchyLevel.
                            string level = rangeSlicer != null ? rangeSlicer.HierarchyLevelMember : ((Slicer)associatedSlicer).HierarchyLevel;

                            // Only supports one level of string filters need to build into full level hierarchy string filters list
                            foreach (StringFilterPair stringFilter in slicerFilter.GetStringFilters(level))
                            {
                                // Values for a field that is already filtered are merged into the
                                // existing pair. For example, an existing Region "East" plus a new
                                // "West" becomes "East|West".
                                StringFilterPair existingFilter = GetStringFilter(stringFilter.Field, queryInfo.StringFilters);
                                if (existingFilter != null)
                                {
                                    existingFilter.Value = existingFilter.Value + "|" + stringFilter.Value;
                                }
                                else
                                {
                                    queryInfo.StringFilters.Add(stringFilter);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flattens each dimension filter of the visual in place, then appends the string filters
        /// it yields for an empty level name.
        /// </summary>
        public void ApplyDimensionFilters(DataVisualBase dataVisual, QueryInfo queryInfo)
        {
            ServiceLogger.LogEnterMethod(ClassName, "ApplyDimensionFilters");
            foreach (CubeDimensionFilter dimensionFilter in dataVisual.DimensionFilters)
            {
                FlattenLevelFilters(dataVisual, dimensionFilter);

                dimensionFilter.GetStringFilters("").ForEach(f => queryInfo.StringFilters.Add(f));
            }
        }

        /// <summary>
        /// Does the same for a performance tile's target filters, but flattens only when leaves sit
        /// at different depths; the slicer-level check is not applied.
        /// </summary>
        public void ApplyTargetDimensionFilters(PerformanceTile performanceTile, QueryInfo queryInfo)
        {
            ServiceLogger.LogEnterMethod(ClassName, "ApplyTargetDimensionFilters");
            foreach (CubeDimensionFilter dimensionFilter in performanceTile.TargetDimensionFilters)
            {
                int levelCount = dimensionFilter.Levels.Count();
                int lowestLevelIndex;

                if (AreLevelFiltersAtDifferentDepths(dimensionFilter.LevelFilters, levelCount, out lowestLevelIndex))
                {
                    foreach (CubeLevelFilter filter in dimensionFilter.LevelFilters)
                    {
                        FlattenLevelFilter(filter, dimensionFilter.Levels.ToArray(), lowestLevelIndex);
                    }
                }

                dimensionFilter.GetStringFilters("").ForEach(f => queryInfo.StringFilters.Add(f));
            }
        }

        /// <summary>
        /// Returns a value string for the first dimension filter whose first level is equivalent to
        /// levelName. Values already present in leafFilterValues are left out. When no filter
        /// matches, or every value is removed, it returns "''".
        /// </summary>
        public string GetLevelFilter(string levelName, List<string> leafFilterValues, Collection<CubeDimensionFilter> dimensionFilters)
        {
            ServiceLogger.LogEnterMethod(ClassName, "GetLevelFilter");

            foreach (CubeDimensionFilter dimensionFilter in dimensionFilters)
            {
                int levelCount = dimensionFilter.Levels.Count();
                int lowestLevelIndex;
                if (AreLevelFiltersAtDifferentDepths(dimensionFilter.LevelFilters, levelCount, out lowestLevelIndex))
                {
                    foreach (CubeLevelFilter filter in dimensionFilter.LevelFilters)
                    {
                        FlattenLevelFilter(filter, dimensionFilter.Levels.ToArray(), lowestLevelIndex);
                    }
                }

                // One slot per level; BuildFilterValue puts each leaf value at the index of its
                // depth, so a tree deeper than the level count would index past the array.
                List<string>[] filterValue = new List<string>[dimensionFilter.Levels.Count];
                BuildFilterValue(dimensionFilter.LevelFilters, filterValue, 0);

                for (int i = 0; i < dimensionFilter.Levels.Count; i++)
                {
                    // If the level is the same as one we need to add dimension filters to and the filter values exist
                    if (filterValue[i] != null && dimensionFilter.Levels[0].IsEquivalentTo(levelName))
                    {
                        // We need to remove the leaf filter matches from the filter
                        for (int j = 0; j < filterValue[i].Count; j++)
                        {
                            if (leafFilterValues.Contains(filterValue[i][j]))
                            {
                                // Stepping j back after RemoveAt keeps the next value from being
                                // skipped. For example, ["A","B","C"] with leaf values ["B"]
                                // leaves ["A","C"].
                                filterValue[i].RemoveAt(j);
                                j--;
                            }
                        }

                        if (filterValue[i].Count > 0)
                        {
                            // Joins the remaining values using the "|" separator and the "'"
                            // argument passed to Join.
                            return filterValue[i].Join("|", "'");
                        }

                        return "''";
                    }
                }
            }

            return "''";
        }

        #region Private Methods

        /// <summary>
        /// Checks whether there are more members in an ObservableCollection than displayed in a chart
        /// </summary>
        private static bool SlicerFilterValuesNotInResults(Slicer slicer, object results)
        {
            object[] firstRow = null;
            if (results as object[][] != null)
            {
                // Only the first row of jagged results is checked. An empty outer array counts as
                // an empty row.
                object[][] rows = (object[][])results;
                firstRow = rows.Length > 0 ? rows[0] : new object[0];
            }
            else if (results as object[] != null)
            {
                firstRow = results as object[];
            }

            if (firstRow != null)
            {
                if (firstRow.Length < slicer.SlicerFilterValues.Count)
                {
                    return true;
                }
                foreach (string value in slicer.SlicerFilterValues)
                {
                    bool inResults = false;
                    foreach (object item in firstRow)
                    {
                        // Items that are not ValuePair never match.
                        inResults = item is ValuePair && ((ValuePair)item).Value == value;
                        if (inResults) break;
                    }

                    if (!inResults)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks whether there are more members in an ObservableCollection than displayed in a chart
        /// </summary>
        private static bool SlicerFilterValuesNotInResults(RangeSlicer slicer, object results)
        {
            // Don't want indexes looked at later to overflow
            object[][] resultsArray = results as object[][];

            // Each row is one result, and its string at column actualLastField is compared with
            // each selected value. Other result shapes return false.
            if (resultsArray != null)
            {
                if (resultsArray.Length < slicer.SlicerFilterValues.Count)
                {
                    return true;
                }
                // If categoryAxisMembers is 2 or more, we've got extra levels on the field getting in the way
                int actualLastField = slicer.CategoryAxisMembers.Count > 0 ? slicer.CategoryAxisMembers.Count - 1 : 0;
                // actualLastField is the last category axis column. Three category members give
                // column 2; none gives column 0.
                foreach (string value in slicer.SlicerFilterValues)
                {
                    for (int i = 0; i < resultsArray.Length; i++)
                    {
                        if (resultsArray[i][actualLastField] is string && value == (string)resultsArray[i][actualLastField])
                        {
                            break;
                        }
                        // Reaching the last row without a break means this selected value matched
                        // no row.
                        if (i == resultsArray.Length - 1) //Gone through each index, without finding match
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// This is currently caused by single selection slicers. In this instance, all the selections are removed
        /// However the charts need to display all the items, not look at the lack of selction on the slicer
        /// This checks to see whether the slicer could cause this issue
        /// </summary>
        private static bool SlicerIsFilteredWithAllItemsSelected(DataVisualBase slicerVisual)
        {
            // True for a Slicer whose selected values are null or empty. True for a RangeSlicer
            // whose SelectionStart and SelectionEnd are both 0. False for any other visual.
            Slicer slicer = slicerVisual as Slicer;
            if (slicer != null)
            {
                return slicer.SlicerFilterValues == null || slicer.SlicerFilterValues.Count == 0;
            }

            RangeSlicer rangeSlicer = slicerVisual as RangeSlicer;
            return rangeSlicer != null && (rangeSlicer.SelectionStart == 0 && rangeSlicer.SelectionEnd == 0);
        }

        /// <summary>
        /// Walks a jagged result recursively, row by row. A flat Slicer row adds the Value of every
        /// ValuePair in it. A flat RangeSlicer row adds one value, the entry at its last category
        /// column. The type check is exact, so any other array type adds nothing.
        /// </summary>
        private static void ConvertSlicerResultsToFilters(object slicerResults, dynamic slicer)
        {
            Type slicerResultsType = slicerResults.GetType();

            if (slicerResultsType == typeof(object[]))
            {
                object[] objectSlicerResults = (object[])slicerResults;
                if (slicer is Slicer)
                {
                    foreach (object item in objectSlicerResults)
                    {
                        if (item is ValuePair)
                        {
                            slicer.SlicerFilterValues.Add(((ValuePair)item).Value);
                        }
                    }
                }
                else if (slicer is RangeSlicer)
                {
                    // Need to set filter values as all existing instead of partial
                    var categoryCount = slicer.CategoryAxisMembers.Count;
                    var lastIndex = categoryCount > 0 ? categoryCount - 1 : 0;

                    // A non-string entry at that column adds null; GetSlicerFilter treats a list
                    // of only nulls as no selection.
                    string item = objectSlicerResults[lastIndex] as string;
                    slicer.SlicerFilterValues.Add(item);
                }
            }
            else if (slicerResultsType == typeof(object[][]))
            {
                foreach (object[] item in (object[][])slicerResults)
                {
                    ConvertSlicerResultsToFilters(item, slicer);
                }
            }
        }

        /// <summary>
        /// A Slicer needs a Member. Any other visual is cast to RangeSlicer, so it would throw
        /// unless it is one, and it needs at least one category and one value axis member.
        /// </summary>
        private bool IsSliceCapable(DataVisualBase slicer)
        {
            ServiceLogger.LogEnterMethod(ClassName, "IsSliceCapable");
            if (slicer.VisualType == VisualType.Slicer)
            {
                return !string.IsNullOrEmpty(((Slicer)slicer).Member);
            }

            return ((RangeSlicer)slicer).CategoryAxisMembers.Any() && ((RangeSlicer)slicer).ValueAxisMembers.Any();
        }

        /// <summary>
        /// Determines if there are filters at a different level within the heirarchy - an indicator that a filter at a non-lowest level has been added in the UI.
        /// This is currently the only way of adding filters at non-lowest levels so we need to determine when this is the case.
        /// </summary>
        private bool AreLevelFiltersAtDifferentDepths(IEnumerable<CubeLevelFilter> levelFilters, int numberOfLevels, out int lowestLevelIndex)
        {
            // Counts leaf filters per depth. lowestLevelIndex ends at the deepest depth holding a
            // leaf. For example, a leaf at depth 0 and another at depth 2 give counts [1,0,1], so
            // the method returns true with index 2. When all leaves share one depth it returns
            // false, but the index is still set to that depth.
            ServiceLogger.LogEnterMethod(ClassName, "AreLevelFiltersAtDifferentDepths");

            int[] filterCountAtLevel = new int[numberOfLevels];
            IncrementLevelFilterCount(levelFilters, filterCountAtLevel, 0);
            int levelsWithFiltersCount = 0;
            lowestLevelIndex = 0;

            // If there is a none zero value for a level that isn't the first, filters at multiple levels are present
            for (int i = 0; i < numberOfLevels; i++)
            {
                if (filterCountAtLevel[i] > 0)
                {
                    lowestLevelIndex = i;
                    levelsWithFiltersCount++;
                }
            }

            return levelsWithFiltersCount > 1;
        }

        /// <summary>
        /// Also flattens for a Slicer whose HierarchyLevel sits below the first level. Because ||
        /// stops at the first true, the depth check's lowestLevelIndex is kept when that check
        /// succeeds.
        /// </summary>
        private void FlattenLevelFilters(DataVisualBase dataVisual, CubeDimensionFilter dimensionFilter)
        {
            // Determine if any level filters are non-lowest level of hierarchy (e.g. a rep sits below a manager, so a Sales Hierarchy filter on the manager won't hit the rep's records)
            int levelCount = dimensionFilter.Levels.Count();
            int lowestLevelIndex;

            if (AreLevelFiltersAtDifferentDepths(dimensionFilter.LevelFilters, levelCount, out lowestLevelIndex) ||
                (dataVisual.VisualType == VisualType.Slicer && ShouldFlattenSlicerFilters((Slicer)dataVisual, dimensionFilter.Levels, levelCount, out lowestLevelIndex)))
            {
                foreach (CubeLevelFilter filter in dimensionFilter.LevelFilters)
                {
                    FlattenLevelFilter(filter, dimensionFilter.Levels.ToArray(), lowestLevelIndex);
                }
            }
        }

        /// <summary>
        /// Gathers the leaves that are not at lowestLevelIndex and gives each one children built
        /// from the level values of its own level and value. The children are expanded further by
        /// AddCubeLevelFilter.
        /// </summary>
        private void FlattenLevelFilter(CubeLevelFilter levelFilter, string[] levels, int lowestLevelIndex)
        {
            ServiceLogger.LogEnterMethod(ClassName, "FlattenLevelFilter");
            List<Tuple<CubeLevelFilter, int>> shallowLevelFilters = new List<Tuple<CubeLevelFilter, int>>();
            if (!FilterAtDeepestLevel(levelFilter, 0, lowestLevelIndex, shallowLevelFilters))
            {
                // Flatten the level filter by adding children as filters
                // e.g. from level filter Level 1: Sales Hierarchy - Name = Manager A
                // We need to change it to Level 1: Sales Hierarchy - Name = Manager A, Children = [ ID = 100, ID = 101 ] etc.
                foreach (var filter in shallowLevelFilters)
                {
                    filter.Item1.Children.Clear();
                    CubeLevelFilter parentFilter = filter.Item1;
                    // New children sit one level below the leaf. With lowestLevelIndex 2 and a
                    // leaf "Manager A" at depth 0, each key from GetLevelValues(levels[0],
                    // "Manager A") becomes a depth 1 child. Each of those gets children from
                    // GetLevelValues(levels[1], key), and expansion stops at depth 2.
                    var levelIndex = filter.Item2 + 1;
                    // Add children grouped by child value - e.g. dimension REP A ID 1 and 2 are grouped into one children with value Rep A
                    var getLevelValues = Context.GetLevelValues(levels[filter.Item2], filter.Item1.Value);

                    foreach (var keyValuePair in getLevelValues)
                    {
                        CubeLevelFilter levelFilters = new CubeLevelFilter(keyValuePair.Key);
                        parentFilter.Children.Add(AddCubeLevelFilter(levelFilters, keyValuePair.Key, levelIndex, levels, lowestLevelIndex));
                    }
                }
            }
        }

        /// <summary>
        /// Collects leaf values into filterValues at the index of their depth; inner nodes add
        /// nothing themselves, only their descendants' leaves count.
        /// </summary>
        private void BuildFilterValue(IEnumerable<CubeLevelFilter> levelFilters, List<string>[] filterValues, int index)
        {
            ServiceLogger.LogEnterMethod(ClassName, "BuildFilterValue");

            foreach (CubeLevelFilter filter in levelFilters)
            {
                if (filter.Children.Count == 0)
                {
                    // Store filter values at a hierarchy level indexed by it's depth, ignoring level and description
                    if (filterValues[index] == null)
                    {
                        filterValues[index] = new List<string>();
                    }
                    filterValues[index].Add(filter.Value);
                }
                else
                {
                    BuildFilterValue(filter.Children, filterValues, index + 1);
                }
            }
        }

        /// <summary>
        /// While levelIndex is above lowestLevelIndex, fetches the level values for levelValueKey
        /// and adds each key as a child, recursing one level deeper. At or below lowestLevelIndex
        /// the filter is returned unchanged.
        /// </summary>
        private CubeLevelFilter AddCubeLevelFilter(CubeLevelFilter filter, string levelValueKey, int levelIndex, string[] levels, int lowestLevelIndex)
        {
            ServiceLogger.LogEnterMethod(ClassName, "AddCubeLevelFilter");

            if (levelIndex < lowestLevelIndex)
            {
                var getLevelValues = Context.GetLevelValues(levels[levelIndex], levelValueKey);

                foreach (var keyValuePair in getLevelValues)
                {
                    CubeLevelFilter childLevelFilter = new CubeLevelFilter(keyValuePair.Key);
                    // Children are added only when a next level exists, so values fetched at the
                    // last level are dropped.
                    if (levelIndex + 1 < levels.Length)
                    {
                        filter.Children.Add(AddCubeLevelFilter(childLevelFilter, keyValuePair.Key, levelIndex + 1, levels, lowestLevelIndex));
                    }
                }
            }

            return filter;
        }

        /// <summary>
        /// Every child is visited, with no early exit, so all shallow leaves get recorded. It
        /// returns true only if every leaf sits exactly at lowestLevelIndex.
        /// </summary>
        private bool FilterAtDeepestLevel(CubeLevelFilter levelFilter, int currentLevelIndex, int lowestLevelIndex, List<Tuple<CubeLevelFilter, int>> shallowLevelFilters)
        {
            ServiceLogger.LogEnterMethod(ClassName, "FilterAtDeepestLevel");

            if (levelFilter.Children.Any())
            {
                bool deepestLevel = true;
                foreach (CubeLevelFilter childFilter in levelFilter.Children)
                {
                    if (!FilterAtDeepestLevel(childFilter, currentLevelIndex + 1, lowestLevelIndex, shallowLevelFilters))
                    {
                        deepestLevel = false;
                    }
                }

                return deepestLevel;
            }

            // If the filter is at the same level as the deepest, return true
            if (currentLevelIndex == lowestLevelIndex)
            {
                return true;
            }

            // Level filter is at a lower level than the deepest
            shallowLevelFilters.Add(new Tuple<CubeLevelFilter, int>(levelFilter, currentLevelIndex));
            return false;
        }

        /// <summary>
        /// Builds a flat dimension filter from a slicer's selection, or returns null when there is
        /// no hierarchy or no non-null value.
        /// </summary>
        private CubeDimensionFilter GetSlicerFilter(DataVisualBase dataVisual)
        {
            ServiceLogger.LogEnterMethod(ClassName, "GetSlicerFilter");

            // Start from the level that the slicer is registed at and work our way back up
            CubeMemberInfo slicerHierarchy = GetSlicerHierarchy(dataVisual);
            if (slicerHierarchy == null)
            {
                return null;
            }

            // This should be all levels hierarchical above the slicer level
            IEnumerable<string> levelNames = slicerHierarchy.Children.Select(l => l.Name);
            IEnumerable<string> slicerFilterValues = null;

            // Deal with range vs single slicers
            Slicer slicer = dataVisual as Slicer;
            if (slicer != null)
            {
                // Selected values win. Without them, the slicer's first dimension filter is
                // flattened in place and its leaf values are used instead.
                if (slicer.SlicerFilterValues.Count > 0)
                {
                    slicerFilterValues = slicer.SlicerFilterValues;
                }
                else if (slicer.DimensionFilters.Count > 0)
                {
                    // Transform level filters into filter values
                    FlattenLevelFilters(slicer, slicer.DimensionFilters[0]);

                    // SelectMany is deferred, so the trees are walked again on each enumeration,
                    // both in the null check and in CreateSlicerFilter.
                    slicerFilterValues = slicer.DimensionFilters[0].LevelFilters.SelectMany(lf => GetLowestLevelFilterValues(lf));
                }
            }
            else
            {
                slicerFilterValues = ((RangeSlicer)dataVisual).SlicerFilterValues;
            }

            // An empty collection also passes All, so no selected values at all gives null, just
            // as a list of only nulls does.
            if (slicerFilterValues == null || slicerFilterValues.All(sfv => sfv == null))
            {
                return null;
            }

            // The hierarchy's Parent supplies the dimension name, and the hierarchy's children
            // supply the levels.
            return CreateSlicerFilter(slicerHierarchy.Parent, levelNames, slicerFilterValues);
        }

        /// <summary>
        /// Returns the values of all leaves under the filter, depth first, or the filter's own
        /// value if it has no children.
        /// </summary>
        private IEnumerable<string> GetLowestLevelFilterValues(CubeLevelFilter filter)
        {
            if (filter.Children.Count == 0)
            {
                return new[] { filter.Value };
            }

            List<string> values = new List<string>();
            foreach (CubeLevelFilter childFilter in filter.Children)
            {
                values.AddRange(GetLowestLevelFilterValues(childFilter));
            }

            return values;
        }

        private CubeMemberInfo GetSlicerHierarchy(DataVisualBase dataVisual)
        {
            ServiceLogger.LogEnterMethod(ClassName, "GetSlicerHierarchy");

            // A RangeSlicer is resolved through its first category axis member, which
            // IsSliceCapable has already required to exist.
            if (dataVisual.VisualType == VisualType.Slicer)
            {
                Slicer slicer = (Slicer)dataVisual;
                return GetHierarchy((CubeMemberInfo)Context.Fields[slicer.Member]);
            }

            if (dataVisual.VisualType == VisualType.RangeSlicer)
            {
                RangeSlicer rangeSlicer = (RangeSlicer)dataVisual;
                return GetHierarchy((CubeMemberInfo)Context.Fields[rangeSlicer.CategoryAxisMembers[0]]);
            }

            return null;
        }

        private CubeMemberInfo GetHierarchy(CubeMemberInfo cubeMember)
        {
            ServiceLogger.LogEnterMethod(ClassName, "GetHierarchy");

            // A dimension maps to its first child, a level to itself and a member to its parent.
            // Any other member type gives null.
            switch (cubeMember.MemberType)
            {
                case MemberType.Dimension:
                    return cubeMember.Children.FirstOrDefault();
                case MemberType.Level:
                    return cubeMember;
                case MemberType.Member:
                    return cubeMember.Parent;
            }

            return null;
        }

        private CubeDimensionFilter CreateSlicerFilter(CubeMemberInfo dimension, IEnumerable<string> levelNames, IEnumerable<string> slicerFilterValues)
        {
            ServiceLogger.LogEnterMethod(ClassName, "CreateSlicerFilter");

            // Each value becomes its own childless top-level filter, and duplicates are kept.
            CubeDimensionFilter slicerFilter = new CubeDimensionFilter(dimension.Name, levelNames.ToArray());
            foreach (string value in slicerFilterValues)
            {
                slicerFilter.LevelFilters.Add(new CubeLevelFilter(value));
            }

            return slicerFilter;
        }

        private bool ShouldFlattenSlicerFilters(Slicer slicer, IEnumerable<string> dimensionFilterLevels, int numberOfLevels, out int lowestLevelIndex)
        {
            ServiceLogger.LogEnterMethod(ClassName, "ShouldFlattenSlicerFilters");

            // Finds the first level equal to the slicer's HierarchyLevel. It returns true only
            // when that level is not the first. For example, levels [Manager, Rep, ID] with "Rep"
            // give index 1 and true. No match gives index 0 and false.
            lowestLevelIndex = 0;

            for (int i = 0; i < numberOfLevels; i++)
            {
                if (dimensionFilterLevels.ElementAt(i) == slicer.HierarchyLevel)
                {
                    lowestLevelIndex = i;
                    break;
                }
            }

            return lowestLevelIndex > 0;
        }

        private void IncrementLevelFilterCount(IEnumerable<CubeLevelFilter> levelFilters, int[] filterCountAtLevel, int level)
        {
            ServiceLogger.LogEnterMethod(ClassName, "IncrementLevelFilterCount");

            // Each leaf adds one to the counter for its depth, and inner nodes recurse one level
            // deeper. Count and ElementAt re-walk the sequence on each pass.
            for (int i = 0; i < levelFilters.Count(); i++)
            {
                if (levelFilters.ElementAt(i).Children.Any())
                {
                    IncrementLevelFilterCount(levelFilters.ElementAt(i).Children, filterCountAtLevel, level + 1);
                }
                else
                {
                    filterCountAtLevel[level]++;
                }
            }
        }

        /// <summary>
        /// Returns an existing level filter for the given field and level
        /// </summary>
        private StringFilterPair GetStringFilter(string field, StringFilterCollection stringFilters)
        {
            // Returns the first pair whose Field equals field by string equality, or null when
            // there is none.
            StringFilterPair existingFilter = null;

            foreach (StringFilterPair stringFilter in stringFilters)
            {
                if (stringFilter.Field == field)
                {
                    existingFilter = stringFilter;
                    break;
                }
            }

            return existingFilter;
        }

        #endregion Private Methods
    }
}
