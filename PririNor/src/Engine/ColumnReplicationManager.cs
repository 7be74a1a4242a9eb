/*
 * Implements the column-direction hooks that the base replication manager calls while expanding a
 * replicator. On entry each expansion records a summary in the sheet's summary data and pushes it
 * onto that sheet's expansion stack; the base pops it once the inner replicators are done. For
 * extra results it inserts columns after the first region, copies the region's columns with their
 * widths, tags row 1 of each copy, and writes each result on the replicator's mapped row. Child
 * contexts are placed using column offsets, and chart series addresses are moved or widened by the
 * inserted column count.
 */
using System.Linq;
using PririNor.Extensions;
using PririNor.Models;
using OfficeOpenXml;
using GartaDex.Resources;
using PririNor.EPPlus;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.FormulaParsing;
using GartaDex;

namespace PririNor.Engine
{
    /// <summary>
    /// The column replicator manager.
    /// </summary>
    internal class ColumnReplicationManager : RangeReplicationManager
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnReplicationManager"/> class.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        public ColumnReplicationManager(ExcelWorksheet worksheet)
            : base(worksheet)
        {
        }
        #endregion

        #region Base abstract method implementations
        /// <inheritdoc />
        protected override void InitializeExpansionSummary(int resultCount, RangeReplicationContext context)
        {
            // For each parent context result, we need to create child summaries for inner replicators.
            var expansionSummary = new ExpansionSummary(context.Replicator.Column, context.Replicator.Region, context.Replicator.ChildReplicators.Count, resultCount);
            // Reserves one child slot per child replicator for each result, so that the summary's
            // Children layout follows result order. When there are no results but there are
            // children, one slot per child replicator is still reserved, so each child that is
            // expanded afterwards has a place to attach.
            int requiredSpace = resultCount == 0 ? context.Replicator.ChildReplicators.Count : context.Replicator.ChildReplicators.Count * resultCount;
            // The null entries are placeholders that nested replicators later fill through
            // Children[context.SiblingIndex]. For example, 2 child replicators and 3 results
            // reserve 6 slots.
            expansionSummary.Children.AddRange(Enumerable.Repeat((ExpansionSummary)null, requiredSpace));

            // An empty stack means this is an outermost replicator, so its summary goes into the
            // sheet's sorted list of column summaries. Otherwise it is nested and fills the slot
            // its parent reserved at its sibling index.
            if (ExecutionContext.Instance.SheetSummaries[this.Worksheet.Name].ExpansionStack.Count == 0)
            {
                ExecutionContext.Instance.SheetSummaries[this.Worksheet.Name].AddColumnExpansionSummary(expansionSummary);
            }
            else
            {
                ExecutionContext.Instance.SheetSummaries[this.Worksheet.Name].ExpansionStack.Peek().Children[context.SiblingIndex] = expansionSummary;
            }

            // Children expanded afterwards find this summary through Peek. The base's
            // ExpandCurrentReplicator pops it after the inner replicators finish, so this push and
            // that pop must stay paired.
            ExecutionContext.Instance.SheetSummaries[this.Worksheet.Name].ExpansionStack.Push(expansionSummary);
            return;
        }

        /// <inheritdoc />
        protected override void InsertRegionSpace(int spaceToInsert, RangeReplicationContext context)
        {
            // Inserting at MappedColumn + Region leaves the original region in place and opens
            // space just after it. Example: mapped column 3, region 2 and 3 results give
            // spaceToInsert 4, inserted at column 5, so the copies fill columns 5 to 8.
            this.Worksheet.InsertColumn(context.MappedColumn + context.Replicator.Region, spaceToInsert);
        }

        /// <inheritdoc />
        protected override void WriteResult(object result, int shift, RangeReplicationContext context)
        {
            // The base passes shift = i * Region, so each result lands in the first column of its
            // own copied region.
            this.Worksheet.Cells[context.MappedRow, context.MappedColumn + shift].SetRangeValue(result);
        }

        /// <inheritdoc />
        protected override void CopyRegion(int shift, RangeReplicationContext context)
        {
            // endingColumn is an offset rather than a column number, so source and target each
            // span exactly Region columns. Example: MappedColumn 3, Region 2, shift 2 gives source
            // C:D and target E:F.
            int endingColumn = context.Replicator.Region - 1;
            int shiftedStartingColumn = context.MappedColumn + shift;

            string startingRange = ExcelReference.GetColumnLetter(context.MappedColumn);
            string endingRange = ExcelReference.GetColumnLetter(context.MappedColumn + endingColumn);

            string shiftedStartingRange = ExcelReference.GetColumnLetter(shiftedStartingColumn);
            string shiftedEndingRange = ExcelReference.GetColumnLetter(shiftedStartingColumn + endingColumn);

            // Whole-column addresses copy every row of the region, not just the replicator's row.
            string addressInput = startingRange + ":" + endingRange;
            string addressOutput = shiftedStartingRange + ":" + shiftedEndingRange;

            // Copy range across, rows contain info regarding what column they originated from.
            EPPlusUtility.CopyRange(this.Worksheet.Cells[addressInput], this.Worksheet.Cells[addressOutput]);

            // Copy column width.
            for (int i = 0; i < context.Replicator.Region; i++)
            {
                // Copy over applied column properties from copied region.
                double colWidth = this.Worksheet.Column(context.MappedColumn + i).Width;
                // Only widths that differ from the sheet default are copied across.
                if (colWidth != this.Worksheet.DefaultColWidth)
                    this.Worksheet.Column(shiftedStartingColumn + i).Width = colWidth;

                // Row 1 of each copied column gets the "Auto" tag added to whatever text it
                // already holds; an empty cell passes null to AddTag.
                ExcelRangeBase tagCell = this.Worksheet.Cells[1, shiftedStartingColumn + i];
                tagCell.Value = JetTags.AddTag(tagCell.Value?.ExtractString(), "Auto", false);
            }
        }
        #endregion

        #region Inner replicator expansion methods
        /// <inheritdoc />
        protected override RangeReplicationContext CreateChildContext(RangeReplicationContext parentContext, ReplicatorModel replicator, int currentReplicatorResultOffset, int siblingShift, int siblingIndex)
        {
            // The row follows only the parent's row shift. The column adds the parent instance
            // offset and the accumulated sibling shift to the model column.
            int row = replicator.Row + parentContext.RowShift;
            int column = replicator.Column + currentReplicatorResultOffset + siblingShift;
            return new RangeReplicationContext(replicator, row, column, siblingIndex);
        }

        /// <inheritdoc />
        protected override int GetShift(RangeReplicationContext context)
        {
            // The base uses this as the parent's shift when placing the first instance of each
            // child replicator.
            return context.ColumnShift;
        }
        #endregion

        #region Chart modifications
        /// <inheritdoc />
        protected override void ModifyExcelChartRange(ExcelChart chart, int newRegionSpace, RangeReplicationContext context)
        {
            foreach (ExcelChartSerie serie in chart.Series)
            {
                var wsName = string.Empty;
                // Only a header strictly right of the replicator column moves; one in the
                // replicator column itself stays. The rebuilt address is absolute in both row and
                // column.
                if (serie.HeaderAddress != null && serie.HeaderAddress.Start.Column > context.Replicator.Column)
                {
                    string headerAdress = ExcelCellBase.GetAddress(serie.HeaderAddress.Start.Row, true, serie.HeaderAddress.Start.Column + newRegionSpace, true);
                    // The sheet prefix is restored only if the original address named this sheet.
                    if (serie.HeaderAddress.Address.Contains(this.Worksheet.Name))
                        wsName = "'" + this.Worksheet.Name + "'!";

                    serie.HeaderAddress = new ExcelAddressBase(wsName + headerAdress);
                }

                var nameAddress = new ExcelAddress(serie.XSeries);
                wsName = string.Empty;
                if (serie.XSeries.Contains(this.Worksheet.Name))
                    wsName = "'" + this.Worksheet.Name + "'!";

                // The start moves only when it is strictly right of the replicator column, while
                // the end is widened when it is at or right of it. Example: replicator column 3,
                // newRegionSpace 4, X series B2:C10 becomes B2:G10. The original $ flags are kept.
                int startCol = nameAddress.Start.Column;
                if (nameAddress.Start.Column > context.Replicator.Column)
                    startCol = startCol + newRegionSpace;

                // The end column is widened unless it lies left of the replicator, so a series that
                // spans the replicated columns grows to cover the copies.
                string shiftedNameAddress = ExcelCellBase.GetAddress(nameAddress.Start.Row, startCol, nameAddress.End.Row, nameAddress.End.Column + (nameAddress.End.Column >= context.Replicator.Column ? newRegionSpace : 0), nameAddress.Start.IsRowFixed, nameAddress.Start.IsColumnFixed, nameAddress.End.IsRowFixed, nameAddress.End.IsColumnFixed);
                serie.XSeries = new ExcelAddress(wsName + shiftedNameAddress).Address;

                // The value series follows the same start and end rules as the X series above.
                var numAddress = new ExcelAddress(serie.Series);
                wsName = string.Empty;
                if (serie.Series.Contains(this.Worksheet.Name))
                    wsName = "'" + this.Worksheet.Name + "'!";

                int startCol2 = numAddress.Start.Column;
                if (numAddress.Start.Column > context.Replicator.Column)
                    startCol2 = startCol2 + newRegionSpace;

                string shiftedNumAddress = ExcelCellBase.GetAddress(numAddress.Start.Row, startCol2, numAddress.End.Row, numAddress.End.Column + (numAddress.End.Column >= context.Replicator.Column ? newRegionSpace : 0), numAddress.Start.IsRowFixed, numAddress.Start.IsColumnFixed, numAddress.End.IsRowFixed, numAddress.End.IsColumnFixed);
                serie.Series = new ExcelAddress(wsName + shiftedNumAddress).Address;
            }
        }
        #endregion
    }
}
