using System;
using System.Collections.Generic;
using System.Linq;
using GartaDex;
using GartaDex.Resources;
using OfficeOpenXml;
using PririNor.Models;
using Telrirex.Services.Shared.Models;

namespace PririNor.Conversion
{
    /// <summary>
    /// Converts one worksheet into its SheetModel: the formulas go through the FormulaConverter,
    /// the replicators it returns are nested by region, and the report options of the sheet are
    /// raised through OnReportOptionConverted.
    /// </summary>
    internal class WorksheetConverter
    {
        private FormulaConverter FormulaConverter { get; }

        public event EventHandler<ReportOptionConvertedEventArgs> OnReportOptionConverted;

        public WorksheetConverter(FormulaConverter formulaConverter)
        {
            FormulaConverter = formulaConverter ?? throw new ArgumentNullException(nameof(formulaConverter));
        }

        /// <summary>
        /// Sheet flags come from the tags in A1 (Dashboard) and the hidden state. A conditional
        /// Hide tag ("Hide+?") in column A turns on conditional row hiding, one in row 1
        /// conditional column hiding. Formulas are converted with Normal, report options with
        /// either operation.
        /// </summary>
        public SheetModel Convert(ExcelWorksheet worksheet, NimbusConversionOperationTypes operationTypes)
        {
            if (worksheet == null)
                throw new ArgumentNullException(nameof(worksheet));

            var sheet = new SheetModel
            {
                Name = worksheet.Name,
                IsHidden = worksheet.Hidden == eWorkSheetHidden.Hidden,
                IsDashboardMode = JetTags.ValueContainsTag(worksheet.Cells[1, 1].Text, JetTags.Dashboard)
            };

            if (worksheet.Dimension == null)
                return sheet;

            var rowReplicators = new List<ReplicatorModel>();
            var columnReplicators = new List<ReplicatorModel>();
            bool containsJetFunctions = false;
            EventHandler<EventArgs> onJetFunction = (s, e) => containsJetFunctions = true;
            FormulaConverter.OnTelrirexFunctionFound += onJetFunction;
            try
            {
                foreach (ExcelRangeBase cell in worksheet.Cells[worksheet.Dimension.Address])
                {
                    if (cell.Start.Column == 1 && cell.Start.Row > 1 && JetTags.ValueContainsTag(cell.Text, JetTags.Hide, true))
                        sheet.ConditionalHideRows = true;
                    if (cell.Start.Row == 1 && cell.Start.Column > 1 && JetTags.ValueContainsTag(cell.Text, JetTags.Hide, true))
                        sheet.ConditionalHideColumns = true;

                    if (string.IsNullOrEmpty(cell.Formula) || !operationTypes.HasFlag(NimbusConversionOperationTypes.Normal))
                        continue;

                    FunctionModel function = FormulaConverter.Convert(cell.Formula, worksheet.Name, cell.Start.Row, cell.Start.Column);
                    switch (function)
                    {
                        case ReplicatorModel replicator when replicator.Type == FunctionType.SheetReplicator:
                            sheet.SheetReplicator = sheet.SheetReplicator ?? replicator;
                            break;
                        case ReplicatorModel replicator when replicator.Type == FunctionType.RowReplicator:
                            rowReplicators.Add(replicator);
                            break;
                        case ReplicatorModel replicator when replicator.Type == FunctionType.ColumnReplicator:
                            columnReplicators.Add(replicator);
                            break;
                        case FunctionModel table when table.Type == FunctionType.Table:
                            sheet.TableCells.Add(table);
                            break;
                    }
                }
            }
            finally
            {
                FormulaConverter.OnTelrirexFunctionFound -= onJetFunction;
            }

            sheet.ContainsJetFunctions = containsJetFunctions;
            sheet.InvalidRowReplicatorRegionCell = Nest(rowReplicators.OrderBy(r => r.Row).ThenBy(r => r.Column), r => r.Row, sheet.RowReplicators);
            sheet.InvalidColumnReplicatorRegionCell = Nest(columnReplicators.OrderBy(r => r.Column).ThenBy(r => r.Row), r => r.Column, sheet.ColumnReplicators);

            ConvertReportOptions(worksheet);
            return sheet;
        }

        /// <summary>
        /// Places each replicator under the innermost earlier replicator whose region holds its
        /// start; those under none are the top level. A nested replicator whose region runs past
        /// its parent's is returned as the invalid cell (the first one found).
        /// </summary>
        private static CellModel Nest(IEnumerable<ReplicatorModel> replicators, Func<ReplicatorModel, int> index, ICollection<ReplicatorModel> topLevel)
        {
            CellModel invalidCell = null;
            var open = new Stack<ReplicatorModel>();
            foreach (ReplicatorModel replicator in replicators)
            {
                while (open.Count > 0 && index(replicator) >= index(open.Peek()) + open.Peek().Region)
                    open.Pop();

                if (open.Count == 0)
                {
                    topLevel.Add(replicator);
                }
                else
                {
                    ReplicatorModel parent = open.Peek();
                    parent.ChildReplicators.Add(replicator);
                    if (invalidCell == null && index(replicator) + replicator.Region > index(parent) + parent.Region)
                        invalidCell = new CellModel(replicator.SheetName, replicator.Row, replicator.Column);
                }

                open.Push(replicator);
            }

            return invalidCell;
        }

        /// <summary>
        /// Report options are the rows tagged Option in column A; row 1 tags the columns holding
        /// their Title, Tooltip, Value and Lookup.
        /// </summary>
        private void ConvertReportOptions(ExcelWorksheet worksheet)
        {
            if (OnReportOptionConverted == null)
                return;

            int lastColumn = worksheet.Dimension.End.Column;
            int FindColumn(string tag) => Enumerable.Range(1, lastColumn).FirstOrDefault(c => c > 1 && JetTags.ValueContainsTag(worksheet.Cells[1, c].Text, tag));
            int titleColumn = FindColumn(JetTags.Title), tooltipColumn = FindColumn(JetTags.Tooltip);
            int valueColumn = FindColumn(JetTags.Value), lookupColumn = FindColumn(JetTags.Lookup);
            if (valueColumn == 0)
                return;

            for (int row = 2; row <= worksheet.Dimension.End.Row; row++)
            {
                if (!JetTags.ValueContainsTag(worksheet.Cells[row, 1].Text, JetTags.Option))
                    continue;

                var option = new ReportOptionModel(
                    Guid.Empty,
                    titleColumn == 0 ? string.Empty : worksheet.Cells[row, titleColumn].Text,
                    tooltipColumn == 0 ? string.Empty : worksheet.Cells[row, tooltipColumn].Text,
                    false,
                    new CellModel(worksheet.Name, row, valueColumn),
                    lookupColumn == 0 ? null : new CellModel(worksheet.Name, row, lookupColumn),
                    worksheet.Cells[row, valueColumn].Value);
                OnReportOptionConverted(this, new ReportOptionConvertedEventArgs { ReportOption = option });
            }
        }

        public class ReportOptionConvertedEventArgs : EventArgs
        {
            public ReportOptionModel ReportOption { get; set; }
        }
    }
}
