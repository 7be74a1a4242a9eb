using System.Collections.Generic;
using System.Linq;

using Telrirex.Data.Shared;
using Telrirex.Excel;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.ReportWizard
{
    /// <summary>
    /// Turns a report definition of the wizard into report formulas on the active sheet of a
    /// workbook: the group replicators, the detail NL() with its NF() columns and headers, the
    /// totals and the report options, at the places that ReportLayoutInfo computes.
    /// </summary>
    internal class Wizard
    {
        private JetWorkbook Report { get; }

        public Wizard(JetWorkbook report)
        {
            Report = report;
        }

        public void CreateReport(ReportInfo reportInfo)
        {
            var sheet = Report.ActiveWorksheet ?? (JetWorksheet)Report.Worksheets[1];
            sheet.MarkAsJetWorksheet();

            var layout = new ReportLayoutInfo(sheet, reportInfo);

            // Report options: the title, then the value that the filters read, one row each.
            foreach (var option in layout.FilterRanges)
            {
                var filter = reportInfo.GetFilter(option.Key);
                option.Value.Value = filter.ReportOptionTitle;
                option.Value.Offset(0, 1).Value = filter.Value;
                sheet.Cell(option.Value.Row, 1).AddTag(JetTags.Option);
            }

            JetRange fieldCache = null;
            if (reportInfo.UseFieldCache)
            {
                fieldCache = layout.FieldCacheRange;
                var cacheCell = fieldCache.Offset(0, 0);
                foreach (string field in reportInfo.Fields)
                {
                    sheet.Cell(fieldCache.Row, cacheCell.Column).Value = field;
                    cacheCell = cacheCell.Offset(0, 1);
                }

                sheet.Cell(fieldCache.Row, 1).AddTag(JetTags.Hide);
            }

            // Each group lists the distinct values of its field within the outer groups.
            var groupFilters = new List<KeyValuePair<string, JetRange>>();
            var groupHeaders = reportInfo.GroupingFieldHeaders.ToList();
            foreach (string group in reportInfo.GroupingFields)
            {
                string header = groupHeaders[groupFilters.Count];
                var groupRange = layout.GroupRanges[group];
                int region = layout.GroupRegions[group];
                groupRange.Formula = BuildList(reportInfo, region > 1 ? "Rows=" + region : "Rows", group, null, groupFilters, layout);
                layout.GroupInitialHeaderRanges[group].Value = header;
                if (layout.GroupFormattedHeaderRanges.TryGetValue(group, out var formattedHeader))
                {
                    formattedHeader.Value = header;
                    formattedHeader.Bold = true;
                }

                sheet.Cell(1, layout.GroupCarryOverColumns[group].Column).AddTag(JetTags.Hide);
                groupFilters.Add(new KeyValuePair<string, JetRange>(group, groupRange));
            }

            // The detail: one record NL() in the hidden carry-over column and one NF() a field; the
            // NF()s lock the record column so each replicated row reads its own record.
            var detail = layout.DetailStartRange;
            detail.Formula = BuildList(reportInfo, "Rows", null, fieldCache, groupFilters, layout);
            sheet.Cell(1, detail.Column).AddTag(JetTags.Hide);
            var captions = reportInfo.FieldCaptions.ToList();
            int column = 0;
            foreach (string field in reportInfo.Fields)
            {
                column++;
                detail.Offset(0, column).Formula = "=NF(" + detail.GetAddress(AddressMode.ColumnAbsolute) + "," + field.Quote() + ")";
                detail.Offset(-1, column).Value = captions[column - 1];
                sheet.Cell(1, detail.Column + column).AddTag(JetTags.Fit);
            }

            if (reportInfo.ExcelFormating)
            {
                layout.DetailFormattedHeaderRange.Value = layout.DetailInitialHeaderRange.Value;
                layout.DetailFormattedHeaderRange.Bold = true;
            }

            WriteTotals(sheet, reportInfo, layout);

            if (reportInfo.OutlineGroups)
            {
                int level = 1;
                foreach (string group in reportInfo.GroupingFields)
                {
                    layout.GroupOutlineRanges[group].OutlineLevel = ++level;
                }
            }
        }

        /// <summary>
        /// Totals of the innermost rows sum the detail; outer group totals and the grand total
        /// sum everything above them with SUBTOTAL, which leaves out the inner subtotals.
        /// </summary>
        private static void WriteTotals(JetWorksheet sheet, ReportInfo reportInfo, ReportLayoutInfo layout)
        {
            if (!reportInfo.HasTotals)
            {
                return;
            }

            foreach (string total in reportInfo.TotallingFields)
            {
                var totalCell = layout.DetailTotalRanges[total];
                int firstRow = reportInfo.HasGroups ? layout.GroupRanges[reportInfo.GetGroupAt(0)].Row : layout.DetailStartRange.Row;
                foreach (string group in reportInfo.GroupingFields)
                {
                    var cell = layout.GetGroupSubtotalCell(sheet, total, group);
                    cell.Formula = Subtotal(sheet, layout.GroupRanges[group].Row, cell);
                    layout.GroupTotalHeaderRanges[group].Value = StringResources.TotalCaption;
                }

                if (reportInfo.HasGroups)
                {
                    totalCell = sheet.Cell(layout.GrandTotalHeaderRange.Row, totalCell.Column);
                }

                totalCell.Formula = Subtotal(sheet, firstRow, totalCell);
            }

            layout.GrandTotalHeaderRange.Value = StringResources.TotalCaption;
        }

        private static string Subtotal(JetWorksheet sheet, int firstRow, JetRange totalCell)
        {
            var first = sheet.Cell(firstRow, totalCell.Column);
            var last = totalCell.Offset(-1, 0);
            return "=SUBTOTAL(9," + first.GetAddress(AddressMode.Relative) + ":" + last.GetAddress(AddressMode.Relative) + ")";
        }

        /// <summary>
        /// An NL() over the report table: the listed field (a group) or the field cache, then the
        /// outer groups, the filters and sorts, the data source and the company.
        /// </summary>
        private static string BuildList(ReportInfo reportInfo, string what, string field, JetRange fieldCache,
            List<KeyValuePair<string, JetRange>> groupFilters, ReportLayoutInfo layout)
        {
            var function = new FunctionBuilder("NL");
            var references = new List<string>();
            function.AddArgument(what);
            function.AddArgument(reportInfo.TableId);
            if (field != null)
            {
                function.AddArgument(field);
            }
            else if (fieldCache != null)
            {
                function.AddReference(references.Count);
                references.Add(fieldCache.GetAddress(AddressMode.Absolute));
            }
            else
            {
                function.AddArgument(string.Empty);
            }

            foreach (var group in groupFilters)
            {
                function.AddArgument(group.Key);
                function.AddReference(references.Count);
                references.Add(group.Value.GetAddress(AddressMode.Relative));
            }

            foreach (var filter in reportInfo.Filters)
            {
                // A field of an enclosing group is already filtered on that group's value.
                if (groupFilters.Any(g => g.Key == filter.Field))
                {
                    continue;
                }

                string name = filter.IsSortField ? (filter.SortType == SortTypes.Descending ? "-" : "+") + filter.Field : filter.Field;
                function.AddArgument(name);
                if (layout.FilterRanges.TryGetValue(filter.Field, out var option))
                {
                    function.AddReference(references.Count);
                    references.Add(option.Offset(0, 1).GetAddress(AddressMode.Absolute));
                }
                else
                {
                    function.AddArgument(filter.Value);
                }
            }

            if (!string.IsNullOrEmpty(reportInfo.DataSourceName))
            {
                function.AddArgument(TagResources.DataSourceEquals);
                function.AddArgument(reportInfo.DataSourceName);
            }

            if (!string.IsNullOrEmpty(reportInfo.Company))
            {
                function.AddArgument(TagResources.CompanyEquals);
                function.AddArgument(reportInfo.Company);
            }

            string formula = function.ToString();
            for (int i = references.Count - 1; i >= 0; i--)
            {
                formula = formula.Replace("{" + i + "}", references[i]);
            }

            return formula;
        }
    }
}
