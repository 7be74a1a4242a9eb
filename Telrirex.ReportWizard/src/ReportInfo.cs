/*
 * Gathers the choices for one report: the table, the detail fields, filters, grouping fields,
 * totalling fields, a data source name and output flags. The lists are created lazily, and the add
 * methods keep them consistent with each other. Grouping a field takes it out of the detail and
 * totalling lists and stops a filter on it from sorting. A total is accepted only for a detail
 * field that isn't grouped. Filters, groups and a data source share one limit of ten, counted by
 * GetFilterCount, and anything that would exceed it is refused with MaxFiltersExceededException
 * after any add is undone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telrirex.Data;
using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.ReportWizard
{
    internal class ReportInfo
    {
        private string myTableId;
        private List<FieldInfo> myFields;
        private ReportFilterCollection myFilters;
        private List<FieldInfo> myTotallingFields;
        private List<FieldInfo> myGroupingFields;
        private bool myOutlineGroups;
        private string myDataSourceName;

        private List<FieldInfo> ReportFields
        {
            get { return myFields ?? (myFields = new List<FieldInfo>()); }
        }

        private ReportFilterCollection ReportFilters
        {
            get { return myFilters ?? (myFilters = new ReportFilterCollection()); }
        }

        private List<FieldInfo> ReportTotallingFields
        {
            get { return myTotallingFields ?? (myTotallingFields = new List<FieldInfo>()); }
        }

        private List<FieldInfo> ReportGroupingFields
        {
            get { return myGroupingFields ?? (myGroupingFields = new List<FieldInfo>()); }
        }
        public ReportInfo()
        {

        }

        public ReportInfo(string tableId, FieldInfo[] fields)
        {
            if (tableId == null)
            {
                throw new ArgumentNullException("tableId", "TableId cannot be null.");    
            }
            
            if (tableId == string.Empty)
            {
                throw new ArgumentException("TableId cannot be empty.");    
            }
            
            if (fields == null)
            {
                throw new ArgumentException("fields cannot be null or empty.");    
            }

            // A field also counts as empty when its ToString text is empty, since Fields, the
            // detail query and the index lookups all use that text.
            if (Array.Exists(fields, field => field == null || string.IsNullOrEmpty(field.ToString())))
            {
                throw new ArgumentException("fields cannot contain a field that is null or empty.");    
            }

            myTableId = tableId;
            // Copies the array into a new list, so later changes to the caller's array don't reach
            // the report.
            myFields = new List<FieldInfo>(fields);
        }

        public string TableId
        {
            // A null table id reads back as empty, and the empty string is stored.
            get { return myTableId ?? (myTableId = string.Empty); }

            set { myTableId = value; }
        }

        public string Company { get; set; }

        public IEnumerable<string> Fields
        {
            get { return ReportFields.Select(@field => @field.ToString()); }
        }

        public IEnumerable<string> FieldCaptions
        {
            get { return ReportFields.Select(@field => @field.Caption); }
        }

        public IEnumerable<ReportFilter> Filters
        {
            get { return ReportFilters; }
        }

        public IEnumerable<string> TotallingFields
        {
            get { return ReportTotallingFields.Select(totallingField => totallingField.ToString()); }
        }

        public IEnumerable<string> GroupingFields
        {
            get { return ReportGroupingFields.Select(groupingField => groupingField.ToString()); }
        }

        public IEnumerable<string> GroupingFieldHeaders
        {
            get { return ReportGroupingFields.Select(groupingField => groupingField.Caption); }
        }
        
        public int FieldCount { get { return ReportFields.Count; } }
        
        public int GroupCount { get { return ReportGroupingFields.Count; } }
        
        public int TotalCount { get { return ReportTotallingFields.Count; } }
        
        public int FilterCount { get { return ReportFilters.Count; } }

        public bool HasReportOptions { get { return ReportFilters.HasReportOptions; } }

        public int ReportOptionCount { get { return ReportFilters.ReportOptionsCount; } }
        
        public bool BreakLinks { get; set; }
        
        public bool ExcelFormating { get; set; }
        
        public bool OutlineGroups
        {
            // Outlining is reported only when at least one totalling field exists, whatever value
            // was set.
            get { return myOutlineGroups && ReportTotallingFields.Count > 0; }
            set { myOutlineGroups = value; }
        }
        
        public string DataSourceName
        {
            get { return myDataSourceName ?? (myDataSourceName = string.Empty); }
            private set { myDataSourceName = value; }
        }
        
        public bool HasTotals { get { return ReportTotallingFields.Count > 0; } }
        
        public bool HasGroups { get { return ReportGroupingFields.Count > 0; } }
        
        public QueryInfo DetailQuery
        {
            // Builds a new QueryInfo on each read from the current table id and field texts.
            get { return new QueryInfo(QueryTypes.Records, TableId, Fields); }
        }

        public ReplicatorInfo DetailReplicator
        {
            get { return new ReplicatorInfo(ReplicatorTypes.Rows, 1); }
        }
        
        public bool UseFieldCache { get; set; }
        
        public void SetDataSource(string dataSourceName)
        {
            // The threshold is one lower when no data source is set yet, because GetFilterCount
            // counts the data source only once it is stored. For example, with no data source and
            // a count of ten, 10 > 9 throws, since adding a source would make eleven; replacing an
            // existing source compares a count that already includes it against 10.
            int dataSourceFilter = string.IsNullOrEmpty(DataSourceName) ? 9 : 10;
            // Clearing the data source with null or empty never throws.
            if (!string.IsNullOrEmpty(dataSourceName) && GetFilterCount() > dataSourceFilter)
            {
                throw new MaxFiltersExceededException();
            }

            DataSourceName = dataSourceName;
        }

        public void AddFilter(ReportFilter filter)
        {
            // The grouping field texts are captured here, but they are only needed for the check
            // after the limit test.
            List<string> groupBys = ReportGroupingFields.ConvertAll(field => field.ToString());
            ReportFilters.Add(filter);

            // The filter is added first so that GetFilterCount sees it, then removed again before
            // throwing, which leaves the collection as it was.
            if (GetFilterCount() > 10)
            {
                ReportFilters.Remove(filter.Field);

                throw new MaxFiltersExceededException();
            }

            // A filtered field that is also a grouping field is not sorted as a filter.
            if (groupBys.Contains(filter.Field))
            {
                filter.IsSortField = false;    
            }
        }

        public ReportFilter GetFilter(string filterField)
        {
            return ReportFilters[filterField];
        }

        public void RemoveFilter(string filterField)
        {
            ReportFilters.Remove(filterField);
        }

        public void AddGroup(FieldInfo groupingField)
        {
            ReportGroupingFields.Add(groupingField);

            // Same order as AddFilter: add, count, then undo and throw, here on the grouping list.
            if (GetFilterCount() > 10)
            {
                ReportGroupingFields.Remove(groupingField);

                throw new MaxFiltersExceededException();
            }

            // The filter, totalling and detail entries for the field change only after the limit
            // check passes, so a refused group changes nothing else.
            if (ReportFilters.Contains(groupingField.ToString()))
            {
                ReportFilters[groupingField.ToString()].IsSortField = false;
            }

            if (ReportTotallingFields.Contains(groupingField))
            {
                ReportTotallingFields.Remove(groupingField);
            }

            // A grouped field leaves the detail list, so FieldCount, Fields and GetFieldIndexOf no
            // longer include it.
            if (ReportFields.Contains(groupingField))
            {
                ReportFields.Remove(groupingField);
            }
        }

        public string GetGroupAt(int groupIndex)
        {
            // An index that is negative or past the end gives an empty string instead of throwing.
            if (ReportGroupingFields.Count <= groupIndex || groupIndex < 0)
            {
                return string.Empty;
            }

            return ReportGroupingFields[groupIndex].ToString();
        }

        public void AddTotal(FieldInfo totallingField)
        {
            // Only detail fields that are not grouped can be totalled; any other field is ignored
            // without error.
            if (!ReportGroupingFields.Contains(totallingField) && ReportFields.Contains(totallingField))
            {
                ReportTotallingFields.Add(totallingField);
            }
        }

        public string GetTotalAt(int totalIndex)
        {
            if (ReportTotallingFields.Count <= totalIndex || totalIndex < 0)
            {
                return string.Empty;
            }

            return ReportTotallingFields[totalIndex].ToString();
        }

        public int GetFieldIndexOf(string field)
        {
            // Matches on the fields' ToString text and returns the field's position in the detail
            // list, or -1 when it is absent.
            List<string> reportFieldNames = ReportFields.ConvertAll(fieldInfo => fieldInfo.ToString());
            if (!reportFieldNames.Contains(field))
            {
                return -1;
            }

            return reportFieldNames.IndexOf(field);
        }

        private int GetFilterCount()
        {
            int filterCount = 0;
            if (!string.IsNullOrEmpty(DataSourceName))
            {
                filterCount++;
            }

            // Example: a data source is set, with three filters and two groups, one of which is
            // also filtered, giving 1 + 3 + 2 - 1 = 5.
            filterCount += ReportFilters.Count + ReportGroupingFields.Count;

            // A field that is both grouped and filtered is counted only once, so one is subtracted
            // for each such group.
            foreach (FieldInfo filter in ReportGroupingFields.Where(group => ReportFilters.Contains(group.ToString())))
            {
                filterCount--;
            }

            return filterCount;
        }
    }
}
