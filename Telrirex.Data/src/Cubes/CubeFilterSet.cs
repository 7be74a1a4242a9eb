/*
 * Turns request filters and sort fields into cube members for a reader. The constructor checks its
 * arguments, creates the three lists, then loads string filters, array filters and sort fields in
 * that order, resolving each field name through the supplied getField callback. Filters whose
 * member is a Measure go to the measure list and all others go to the dimension list, so within
 * each list string filters come before array filters. The lists are filled only during
 * construction and are then read through the public enumerables and counts.
 */
using Telrirex.Data.Shared;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
namespace Telrirex.Data.Cubes
{
    // Packages all the Filtering and Sorting information into one class for passing.
    internal class CubeFilterSet
    {
        // All Dimension filtering information for passing to the CubeReader
        public IEnumerable<CubeFilterInfo<string>> DimensionFilters
        {
            // Returns the backing list itself, typed only as an enumerable, so the count
            // properties always agree with what is enumerated.
            get { return DimensionFilterList; }
        }

        // All Measure filtering information for passing to the CubeReader
        public IEnumerable<CubeFilterInfo<string>> MeasureFilters
        {
            get { return MeasureFilterList; }
        }

        // All sorting information for passing to the CubeReader
        public IEnumerable<CubeSortInfo> SortFields
        {
            get { return SortFieldList; }
        }

        // Number of Dimension filters
        public int DimensionFilterCount
        {
            get { return DimensionFilterList.Count; }
        }

        // Number of Measure filters
        public int MeasureFilterCount
        {
            get { return MeasureFilterList.Count; }
        }

        // Dimension filters used internally to build the DimensionFilters
        private List<CubeFilterInfo<string>> DimensionFilterList
        {
            get;
            set;
        }

        // Measure filters
        private List<CubeFilterInfo<string>> MeasureFilterList
        {
            get;
            set;
        }

        // Sort Fields used internall to build the SortFields
        private List<CubeSortInfo> SortFieldList
        {
            get;
            set;
        }

        // Initializes a new instance of CubeFilterSet
        public CubeFilterSet(TableInfo table, StringFilterCollection stringFilters, ArrayFilterCollection arrayFilters, SortFieldCollection sortFields, Func<TableInfo, string, CubeMemberInfo> getField)
        {
            // Each argument is required and checked before any list is built or any field is
            // resolved.
            if (table == null)
                throw new ArgumentNullException("table");
            if (stringFilters == null)
                throw new ArgumentNullException("stringFilters");
            if (arrayFilters == null)
                throw new ArgumentNullException("arrayFilters");
            if (sortFields == null)
                throw new ArgumentNullException("sortFields");
            if (getField == null)
                throw new ArgumentNullException("getField");

            // The lists must exist before the load calls below, which add to them directly.
            DimensionFilterList = new List<CubeFilterInfo<string>>();
            MeasureFilterList = new List<CubeFilterInfo<string>>();
            SortFieldList = new List<CubeSortInfo>();

            LoadStringFilters(table, stringFilters, getField);
            LoadArrayFilters(table, arrayFilters, getField);
            LoadSortFields(table, sortFields, getField);
        }

        private void LoadArrayFilters(TableInfo table, ArrayFilterCollection arrayFilters, Func<TableInfo, string, CubeMemberInfo> getField)
        {
            arrayFilters.ForEach(arrayFilter =>
            {
                CubeMemberInfo field = getField(table, arrayFilter.Field);
                // Array values are joined into one pipe-separated string, e.g. values A and B give
                // "A|B", which is then filed like a single string filter.
                string filterText = arrayFilter.Value.Join("|");
                var filter = new CubeFilterInfo<string>(field, filterText);
                // Any member type other than Measure, including Level, is treated as a dimension
                // filter.
                if (field.MemberType == Services.Shared.Models.MemberType.Measure)
                {
                    MeasureFilterList.Add(filter);
                }
                else
                {
                    DimensionFilterList.Add(filter);
                }
            });
        }

        // Retrieves the mapped cube field for the filter and populates the CubeFilterCollection.
        private void LoadStringFilters(TableInfo table, StringFilterCollection stringFilters, Func<TableInfo, string, CubeMemberInfo> getField)
        {
            stringFilters.ForEach<StringFilterPair>(stringFilter => {
                CubeMemberInfo field = getField(table, stringFilter.Field);
                // The member is resolved through getField first, but a value for which
                // IsWildcardFilter returns true adds nothing to either list.
                if (!stringFilter.Value.IsWildcardFilter())
                {
                    var filter = new CubeFilterInfo<string>(field, stringFilter.Value);
                    if (field.MemberType == Services.Shared.Models.MemberType.Measure)
                    {
                        MeasureFilterList.Add(filter);
                    }
                    else
                    {
                        DimensionFilterList.Add(filter);
                    }
                }
            });
        }

        // Populates the CubeSortCollection with the mapped cube fields.
        private void LoadSortFields(TableInfo table, SortFieldCollection sortFields, Func<TableInfo, string, CubeMemberInfo> getField)
        {
            foreach (var sortField in sortFields)
            {
                // Sum sorting is rejected before getField runs; sort fields processed earlier are
                // already in the list, but the exception aborts the constructor.
                if (sortField.SortType == SortTypes.Sum) {
                    throw new SortBySumNotSupportedException();
                }
                var field = getField(table, sortField.Name);
                // Only Descending sorts in reverse; every other sort type is stored as ascending.
                SortFieldList.Add(new CubeSortInfo(field, sortField.SortType == SortTypes.Descending));
            }
        }
    }
}
