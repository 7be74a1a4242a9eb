/*
 * Works out, once at construction, where each part of a report sits on a worksheet: the detail
 * start, headers, per-group ranges and outline spans, total cells, grand total header, report
 * option cells and the field cache row. CalculateLayout runs these steps in a fixed order because
 * each reads what an earlier step set. The group or default layout fixes DetailStartRange, which
 * the totals and header steps use, and the field cache range is built from the detail header
 * range. Results are kept in properties and in dictionaries keyed by field text, and
 * GetGroupSubtotalCell combines two of those dictionaries.
 */
using System.Collections.Generic;

using Telrirex.Excel;

namespace Telrirex.ReportWizard
{
    internal class ReportLayoutInfo
    {
        private Dictionary<string, JetRange> myDetailTotalRanges;
        private Dictionary<string, JetRange> myGroupRanges;
        private Dictionary<string, JetRange> myGroupTotalingRows;
        private Dictionary<string, JetRange> myGroupInitialHeaderRanges;
        private Dictionary<string, JetRange> myGroupFormattedHeaderRanges;
        private Dictionary<string, JetRange> myGroupTotalHeaderRanges;
        private Dictionary<string, JetRange> myDetailTotalingFieldRanges;
        private Dictionary<string, JetRange> myFilterRanges;
        private Dictionary<string, JetRange> myGroupCarryOverColumns;
        private Dictionary<string, JetRange> myGroupOutlineRanges;
        private Dictionary<string, int> myRegions;

        public JetRange DetailStartRange { get; private set; }

        public Dictionary<string, JetRange> DetailTotalingFieldRanges
        {
            get
            {
                return myDetailTotalingFieldRanges
                       ?? (myDetailTotalingFieldRanges = new Dictionary<string, JetRange>());
            }
        }

        public Dictionary<string, JetRange> DetailTotalRanges
        {
            get
            {
                return myDetailTotalRanges
                       ?? (myDetailTotalRanges = new Dictionary<string, JetRange>());
            }
        }

        public JetRange DetailInitialHeaderRange { get; private set; }

        public JetRange DetailFormattedHeaderRange { get; private set; }

        public JetRange FieldCacheRange { get; private set; }

        public JetRange GrandTotalHeaderRange { get; private set; }

        public Dictionary<string, JetRange> GroupCarryOverColumns
        {
            get
            {
                return myGroupCarryOverColumns
                       ?? (myGroupCarryOverColumns = new Dictionary<string, JetRange>());
            }
        }

        public Dictionary<string, JetRange> GroupFormattedHeaderRanges
        {
            get
            {
                return myGroupFormattedHeaderRanges
                       ?? (myGroupFormattedHeaderRanges = new Dictionary<string, JetRange>());
            }
        }

        public Dictionary<string, JetRange> GroupInitialHeaderRanges
        {
            get
            {
                return myGroupInitialHeaderRanges
                       ?? (myGroupInitialHeaderRanges = new Dictionary<string, JetRange>());
            }
        }

        public Dictionary<string, JetRange> GroupOutlineRanges
        {
            get
            {
                return myGroupOutlineRanges ?? (myGroupOutlineRanges = new Dictionary<string, JetRange>());
            }
        }

        public Dictionary<string, JetRange> GroupRanges
        {
            get { return myGroupRanges ?? (myGroupRanges = new Dictionary<string, JetRange>()); }
        }

        public Dictionary<string, int> GroupRegions
        {
            get { return myRegions ?? (myRegions = new Dictionary<string, int>()); }
        }

        public Dictionary<string, JetRange> GroupTotalHeaderRanges
        {
            get
            {
                return myGroupTotalHeaderRanges
                       ?? (myGroupTotalHeaderRanges = new Dictionary<string, JetRange>());
            }
        }

        public Dictionary<string, JetRange> FilterRanges
        {
            get { return myFilterRanges ?? (myFilterRanges = new Dictionary<string, JetRange>()); }
        }

        public Dictionary<string, JetRange> GroupTotalingRows
        {
            get
            {
                return myGroupTotalingRows ?? (myGroupTotalingRows = new Dictionary<string, JetRange>());
            }
        }

        public int LastColumn
        {
            // Valid only after construction has set DetailInitialHeaderRange; it gives the last
            // column of the detail headers.
            get { return DetailInitialHeaderRange.LastColumn; }
        }

        public ReportLayoutInfo(JetWorksheet reportSheet, ReportInfo reportInfo)
        {
            CalculateLayout(reportSheet, reportInfo);
        }

        public JetRange GetGroupSubtotalCell(JetWorksheet reportSheet, string totalingField, string group)
        {
            // Takes the row from the group's totalling row and the column from the totalling
            // field's detail total cell; an unknown group or field makes the dictionary indexer
            // throw KeyNotFoundException.
            int groupSubtotalCellRow = GroupTotalingRows[group].Row;
            int groupSubtotalCellColumn = DetailTotalRanges[totalingField].Column;
            return reportSheet.Cell(groupSubtotalCellRow, groupSubtotalCellColumn);
        }

        private void CalculateLayout(JetWorksheet reportSheet, ReportInfo reportInfo)
        {
            // SetGroupLayout sets both DetailStartRange and GrandTotalHeaderRange itself; the else
            // branch uses fixed cells.
            if (reportInfo.GroupCount > 0)
            {
                SetGroupLayout(reportSheet, reportInfo);
            }
            else
            {
                // Row 5 when ExcelFormating is on, otherwise row 4, both in column 4; the grand
                // total header goes two rows below.
                DetailStartRange = reportInfo.ExcelFormating ? reportSheet.Cell(5, 4) : reportSheet.Cell(4, 4);

                GrandTotalHeaderRange = DetailStartRange.Offset(2, 0);
            }

            // Must follow the group or default step, since it reads DetailStartRange and may move
            // GrandTotalHeaderRange.
            if (reportInfo.HasTotals)
            {
                SetTotalsLayout(reportSheet, reportInfo);
            }

            SetHeaderRanges(reportSheet, reportInfo);

            SetReportOptionRanges(reportSheet, reportInfo);

            // Must come after SetHeaderRanges, since it reads DetailInitialHeaderRange.
            SetFieldCacheRange(reportSheet);
        }

        private void SetReportOptionRanges(JetWorksheet reportSheet, ReportInfo reportInfo)
        {
            if (reportInfo.HasReportOptions)
            {
                // Both ranges start from the cell at row 2, column 2: InsertRight is called twice
                // on its column, then InsertDown once on its row for each report option filter.
                JetRange reportOptionColumn = reportSheet.Cell(2, 2).EntireColumn;
                JetRange filterRow = reportSheet.Cell(2, 2).EntireRow;

                reportOptionColumn.InsertRight();
                reportOptionColumn.InsertRight();

                foreach (ReportFilter filter in reportInfo.Filters)
                {
                    if (filter.IsReportOption)
                    {
                        filterRow.InsertDown();
                    }
                }

                // Each report option filter gets the next cell down column 3, starting at row 2,
                // in the order Filters enumerates them; for example, three options map to rows 2,
                // 3 and 4.
                JetRange reportOptionRange = reportSheet.Cell(2, 3);
                foreach (ReportFilter filter in reportInfo.Filters)
                {
                    if (filter.IsReportOption)
                    {
                        FilterRanges.Add(filter.Field, reportOptionRange);
                        reportOptionRange = reportOptionRange.Offset(1, 0);
                    }
                }
            }
        }

        private void SetGroupLayout(JetWorksheet reportSheet, ReportInfo reportInfo)
        {
            // Groups form a staircase from row 5, column 5, with each next group one row down and
            // two columns right. With two groups, the first sits at (5,5) and the second at (6,7).
            JetRange groupRange = reportSheet.Cell(5, 5);
            if (reportInfo.HasReportOptions)
            {
                groupRange = groupRange.Offset(FilterRanges.Count, FilterRanges.Count);
            }

            int groupCount = reportInfo.GroupCount;
            // Four rows per group plus two, counted from the first group cell; two groups put the
            // grand total header at row 15, column 5.
            GrandTotalHeaderRange = groupRange.Offset((groupCount * 4) + 2, 0);

            foreach (string group in reportInfo.GroupingFields)
            {
                GroupRanges.Add(group, groupRange);
                // The initial header sits one row above the group cell; the formatted header is
                // fixed on row 4 in the group's column.
                GroupInitialHeaderRanges.Add(group, groupRange.Offset(-1, 0));
                if (reportInfo.ExcelFormating)
                {
                    GroupFormattedHeaderRanges.Add(group, reportSheet.Cell(4, groupRange.Column));
                }

                // The carry-over column is the whole column just left of the group cell.
                GroupCarryOverColumns.Add(group, groupRange.Offset(0, -1).EntireColumn);
                // groupCount drops by one after each group, so outer groups get lower totalling
                // rows: with two groups, the first is at 5 + 6 + 1 = 12 and the second at 6 + 3 +
                // 0 = 9.
                GroupTotalingRows.Add(group, groupRange.Offset((groupCount * 3) + (groupCount - 1), 0).EntireRow);
                GroupTotalHeaderRanges.Add(group, groupRange.Offset((groupCount * 3) + (groupCount - 1), 0));

                // The region counts rows below the group cell that the outline covers: with two
                // groups and totals, 9 for the first group and 5 for the second; without totals, 4
                // and 3.
                if (reportInfo.HasTotals)
                {
                    GroupRegions.Add(group, (groupCount * 4) + 1);
                }
                else
                {
                    GroupRegions.Add(group, groupCount + 2);
                }

                // Outline rows run from the header row above the group down to the group row plus
                // its region, for example rows 4 to 14 for the first of two groups with totals.
                // Column 1 only picks the end row.
                JetRange outlineStartRange = groupRange.Offset(-1, 0);
                JetRange outlineEndRange = reportSheet.Cell(groupRange.Row + GroupRegions[group], 1);
                GroupOutlineRanges.Add(
                    group,
                    reportSheet.GetRange(
                        outlineStartRange.EntireRow,
                        outlineEndRange.EntireRow));

                groupRange = groupRange.Offset(1, 2);
                groupCount--;
            }

            // After the loop, groupRange is one step past the last group, and the detail starts
            // one column left of it, for example (7,8) after groups at (5,5) and (6,7).
            DetailStartRange = groupRange.Offset(0, -1);
        }

        private void SetTotalsLayout(JetWorksheet reportSheet, ReportInfo reportInfo)
        {
            foreach (string totallingField in reportInfo.TotallingFields)
            {
                // The column is one right of DetailStartRange plus the field's position in the
                // detail list; a start at (4,4) and index 2 give column 7, with cells at (4,7) and
                // (6,7).
                int fieldColumn = DetailStartRange.Column + 1 + reportInfo.GetFieldIndexOf(totallingField);
                int fieldRow = DetailStartRange.Row + 2;

                DetailTotalingFieldRanges.Add(
                    totallingField,
                    reportSheet.Cell(DetailStartRange.Row, fieldColumn));
                DetailTotalRanges.Add(
                    totallingField,
                    reportSheet.Cell(fieldRow, fieldColumn));
            }

            // Without groups, the grand total header moves on its row to the column just left of
            // the first totalling field, for example (6,6) when the first total is in column 7.
            // CalculateLayout calls this only when HasTotals is true, so GetTotalAt(0) names a
            // field.
            if (!reportInfo.HasGroups)
            {
                GrandTotalHeaderRange = reportSheet.Cell(
                    GrandTotalHeaderRange.Row,
                    (DetailTotalRanges[reportInfo.GetTotalAt(0)].Column) - 1);
            }
        }

        private void SetHeaderRanges(JetWorksheet reportSheet, ReportInfo reportInfo)
        {
            // Get the initial header range of the report.
            JetRange initialHeaderStart = DetailStartRange.Offset(-1, 1);
            // Spans FieldCount columns, starting one column right of the detail start on the row
            // above it; a start at (4,4) with three fields gives (3,5) to (3,7).
            JetRange initialHeaderEnd = initialHeaderStart.Offset(0, reportInfo.FieldCount - 1);
            DetailInitialHeaderRange = reportSheet.GetRange(initialHeaderStart, initialHeaderEnd);

            // Get the formatted header range of the report.
            if (reportInfo.ExcelFormating)
            {
                // The formatted header is fixed on row 4, in the same columns as the initial
                // header.
                JetRange formattedStart = reportSheet.Cell(4, initialHeaderStart.Column);
                JetRange formattedEnd = reportSheet.Cell(4, initialHeaderEnd.Column);
                DetailFormattedHeaderRange = reportSheet.GetRange(formattedStart, formattedEnd);
            }
            else
            {
                // Without ExcelFormating, both header properties refer to the same range.
                DetailFormattedHeaderRange = DetailInitialHeaderRange;
            }
        }

        private void SetFieldCacheRange(JetWorksheet reportSheet)
        {
            // Covers row 2 across the same columns as the detail header.
            JetRange headerFieldsRangeStart = reportSheet.Cell(2, DetailInitialHeaderRange.Column);
            JetRange headerFieldsRangeEnd = reportSheet.Cell(2, DetailInitialHeaderRange.LastColumn);

            FieldCacheRange = reportSheet.GetRange(headerFieldsRangeStart, headerFieldsRangeEnd);
        }
    }
}
