/*
 * Fills in the row-oriented steps of range replication for one worksheet. It inserts rows below a
 * replicator's template region, copies that region with its custom row heights for each extra
 * result, and writes each result into the replicator's column. It builds child contexts that sit
 * lower on the sheet, and stretches or moves chart series addresses to match the inserted rows.
 * Each expansion is also recorded as an ExpansionSummary on the sheet's summary stack in
 * ExecutionContext, so nested replicators hang under their parent's summary.
 */
using System.Linq;
using PririNor.EPPlus;
using PririNor.Extensions;
using PririNor.Models;
using GartaDex;
using GartaDex.Resources;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;

namespace PririNor.Engine
{
    internal class RowReplicationManager : RangeReplicationManager
    {
        #region Public Constructors

        /// <inheritdoc />
        public RowReplicationManager(ExcelWorksheet worksheet) 
            :base(worksheet)
        {
        }

        #endregion

        #region Protected Methods     
        
        /// <inheritdoc />
        protected override void InitializeExpansionSummary(int resultCount, RangeReplicationContext context)
        {
            // The summary records the replicator's template row, its region height in rows, its
            // number of child replicators and the number of results produced.
            ExpansionSummary expansionSummary = new ExpansionSummary(context.Replicator.Row, context.Replicator.Region, context.Replicator.ChildReplicators.Count, resultCount);

            // With no results, one slot per child is still reserved. For example, 3 children and
            // 0 results reserve 3 slots, while 3 children and 2 results reserve 6.
            int expandChildren = resultCount == 0
                ? context.Replicator.ChildReplicators.Count
                : context.Replicator.ChildReplicators.Count * resultCount;

            expansionSummary.Children.AddRange(Enumerable.Repeat((ExpansionSummary)null, expandChildren));

            // An empty stack means this is a top-level replicator, so its summary is added
            // directly to the sheet summary. Otherwise it fills one of the null slots that the
            // enclosing replicator reserved, indexed by this context's sibling position.
            if (ExecutionContext.Instance.SheetSummaries[Worksheet.Name].ExpansionStack.Count == 0)
            {
                ExecutionContext.Instance.SheetSummaries[Worksheet.Name].AddRowExpansionSummary(expansionSummary);
            }
            else if (context.SiblingIndex > 0)
            {
                int expandChildrenLength = ExecutionContext.Instance.SheetSummaries[Worksheet.Name].ExpansionStack.Peek().Children.Count - 1;

                if (expandChildrenLength == 0)
                {
                    ExecutionContext.Instance.SheetSummaries[Worksheet.Name].ExpansionStack.Peek().Children[expandChildrenLength] = expansionSummary;
                }
                else
                {
                    ExecutionContext.Instance.SheetSummaries[Worksheet.Name].ExpansionStack.Peek().Children[context.SiblingIndex] = expansionSummary;
                }
            }
            else
            {
                ExecutionContext.Instance.SheetSummaries[Worksheet.Name].ExpansionStack.Peek().Children[context.SiblingIndex] = expansionSummary;
            }

            // Pushing makes this summary the parent for the child replicators initialized after
            // it, so their summaries land in the slots reserved above.
            ExecutionContext.Instance.SheetSummaries[Worksheet.Name].ExpansionStack.Push(expansionSummary);
        }

        /// <inheritdoc />
        protected override void InsertRegionSpace(int spaceToInsert, RangeReplicationContext context)
        {
            // The new rows go directly after the template region. For example, MappedRow 5 with
            // Region 2 inserts at row 7, so the template rows stay in place and everything below
            // moves down by spaceToInsert.
            Worksheet.InsertRow(context.MappedRow + context.Replicator.Region, spaceToInsert);
        }
        
        /// <inheritdoc />
        protected override void WriteResult(object result, int shift, RangeReplicationContext context)
        {
            // Shift is the row offset of this result from the mapped row, while the column stays
            // fixed.
            Worksheet.Cells[context.MappedRow + shift, context.MappedColumn].SetRangeValue(result);
        }

        /// <inheritdoc />
        protected override void CopyRegion(int shift, RangeReplicationContext context)
        {
            // Region is a row count, so endRow is the offset of the region's last row. For
            // example, MappedRow 5, Region 2 and shift 4 copy rows "5:6" onto rows "9:10".
            int endRow = context.Replicator.Region - 1;
            int shiftedRow = context.MappedRow + shift;

            string sourceCopyRange = string.Format("{0}:{1}", context.MappedRow, context.MappedRow + endRow);
            string targetCopyRange = string.Format("{0}:{1}", shiftedRow, shiftedRow + endRow);

            EPPlusUtility.CopyRange(Worksheet.Cells[sourceCopyRange], Worksheet.Cells[targetCopyRange]);

            for (int i = 0; i < context.Replicator.Region; i++)
            {
                // Only non-default heights are copied, so copied rows that had the default height
                // keep following the sheet default.
                double currentRowHeight = Worksheet.Row(context.MappedRow + i).Height;
                if (currentRowHeight != Worksheet.DefaultRowHeight)
                {
                    Worksheet.Row(shiftedRow + i).Height = currentRowHeight;
                }

                // Column A of each copied row gets the "Auto" tag appended to whatever value it
                // already holds.
                ExcelRangeBase instanceCell = Worksheet.Cells[shiftedRow + i, 1];
                instanceCell.Value = JetTags.AddTag(instanceCell.Value?.ExtractString(), "Auto", false);
            }
        }

        /// <inheritdoc />
        protected override RangeReplicationContext CreateChildContext(RangeReplicationContext parentContext, ReplicatorModel replicator, int currentReplicatorResultOffset, int siblingShift, int siblingIndex)
        {
            // The child's row is its template row, plus the offset of the parent's current result,
            // plus the rows taken by earlier siblings. For example, row 10, offset 6 and sibling
            // shift 2 give row 18. Columns only move by the parent's column shift.
            int childRow = replicator.Row + currentReplicatorResultOffset + siblingShift;
            int childColumn = replicator.Column + parentContext.ColumnShift;

            return new RangeReplicationContext(replicator, childRow, childColumn, siblingIndex);
        }

        /// <inheritdoc />
        protected override int GetShift(RangeReplicationContext context)
        {
            return context.RowShift;
        }

        /// <inheritdoc />
        protected override void ModifyExcelChartRange(ExcelChart chart, int newRegionSpace, RangeReplicationContext context)
        {
            foreach (ExcelChartSerie serie in chart.Series)
            {
                // The sheet prefix is rebuilt separately for the header, the X series and the Y
                // series, so it is reset before each one.
                string localSheetReference = string.Empty;

                // Modify header address
                if (serie.HeaderAddress != null && serie.HeaderAddress.Start.Row > context.Replicator.Row)
                {
                    // A header strictly below the replicator row moves down by the inserted rows
                    // and is rewritten as an absolute address.
                    string headerAddress = ExcelCellBase.GetAddress(serie.HeaderAddress.Start.Row + newRegionSpace, true, serie.HeaderAddress.Start.Column, true);

                    // The quoted sheet prefix is put back only when the old address text named
                    // this worksheet.
                    if (serie.HeaderAddress.Address.Contains(Worksheet.Name))
                    {
                        localSheetReference = $"'{Worksheet.Name}'!";
                    }

                    serie.HeaderAddress = new ExcelAddressBase(localSheetReference + headerAddress);
                }

                // Modify x-axis address
                ExcelAddress xAxisAddress = new ExcelAddress(serie.XSeries);
                localSheetReference = string.Empty;

                if (serie.XSeries.Contains(Worksheet.Name))
                {
                    localSheetReference = $"'{Worksheet.Name}'!";
                }

                int xAxisAddressStartRow = xAxisAddress.Start.Row;
                // The start row moves only when it lies below the replicator. The end row moves unless
                // it lies above the replicator, so a series that covers the replicator grows by newRegionSpace.
                if (xAxisAddress.Start.Row > context.Replicator.Row)
                {
                    xAxisAddressStartRow += newRegionSpace;
                }

                // Example with replicator row 5 and newRegionSpace 3: A3:A8 becomes A3:A11, A6:A8
                // becomes A9:A11, and A2:A4 is left unchanged. Because the end test uses >= but
                // the start test uses >, a range starting on the replicator row itself grows
                // rather than moves.
                string xAxisAddressString = ExcelCellBase.GetAddress(xAxisAddressStartRow,
                    xAxisAddress.Start.Column,
                    xAxisAddress.End.Row + (xAxisAddress.End.Row >= context.Replicator.Row ? newRegionSpace : 0),
                    xAxisAddress.End.Column,
                    xAxisAddress.Start.IsRowFixed,
                    xAxisAddress.Start.IsColumnFixed,
                    xAxisAddress.End.IsRowFixed,
                    xAxisAddress.End.IsColumnFixed);

                // The fixed-row and fixed-column flags of both corners carry over, so absolute or
                // relative references keep their form.
                serie.XSeries = new ExcelAddress(localSheetReference + xAxisAddressString).Address;

                // Modify y-axis address
                ExcelAddress yAxisAddress = new ExcelAddress(serie.Series);
                localSheetReference = string.Empty;

                if (serie.Series.Contains(Worksheet.Name))
                {
                    localSheetReference = $"'{Worksheet.Name}'!";
                }

                int yAxisAddressStartRow = yAxisAddress.Start.Row;
                // The Y values follow the same start and end rules as the X series, so both axes
                // keep covering the same rows.
                if (yAxisAddress.Start.Row > context.Replicator.Row)
                {
                    yAxisAddressStartRow += newRegionSpace;
                }

                string yAxisAddressString = ExcelCellBase.GetAddress(yAxisAddressStartRow,
                    yAxisAddress.Start.Column,
                    yAxisAddress.End.Row + (yAxisAddress.End.Row >= context.Replicator.Row ? newRegionSpace : 0),
                    yAxisAddress.End.Column,
                    yAxisAddress.Start.IsRowFixed,
                    yAxisAddress.Start.IsColumnFixed,
                    yAxisAddress.End.IsRowFixed,
                    yAxisAddress.End.IsColumnFixed);

                serie.Series = new ExcelAddress(localSheetReference + yAxisAddressString).Address;
            }
        }

        #endregion
    }
}
