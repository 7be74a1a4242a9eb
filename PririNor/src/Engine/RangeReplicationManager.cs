using System;
using System.Collections.Generic;
using System.Linq;
using PririNor.EPPlus;
using PririNor.Models;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.FormulaParsing;

namespace PririNor.Engine
{
    /// <summary>
    /// Serves as the base class for replicator instances and performs contiguous spacing
    /// for model row or column values.
    /// </summary>
    internal abstract class RangeReplicationManager
    {
        /// <summary>
        /// Gets the worksheet.
        /// </summary>
        protected ExcelWorksheet Worksheet { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeReplicationManager"/> class.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        public RangeReplicationManager(ExcelWorksheet worksheet)
        {
            Worksheet = worksheet;
        }

        #region Methods
        /// <summary>
        /// Expands the replicator starting at the specified row and column and performs
        /// an Excel calculate operation on the non-value replicated upon. Child replicators
        /// are similarly expanded for each model value.
        /// </summary>
        /// <param name="replicator">The replicator.</param>
        /// <param name="currentRow">The current row.</param>
        /// <param name="currentColumn">The current column.</param>
        public void ExpandReplicator(ReplicatorModel replicator, int currentRow, int currentColumn)
        {
            if (replicator == null)
                throw new ArgumentNullException(nameof(replicator));

            var context = new RangeReplicationContext(replicator, currentRow, currentColumn);
            this.ExpandCurrentReplicator(context);
        }

        private int ExpandCurrentReplicator(RangeReplicationContext context)
        {
            // Evaluates the replicator's anchor cell. The results are read from
            // ExecutionContext.LastResult, which this calculation is expected to set.
            EPPlusUtility.CalculateUtil(Worksheet.Cells[context.MappedRow, context.MappedColumn], new ExcelCalculationOption { AllowCirculareReferences = true });
            object[] results = ExecutionContext.Instance.LastResult as object[];

            var currentReplicatorResultOffsets = new List<int>();
            // A null or non-array result counts as zero results. The summary is still recorded, so
            // that the mapping and child slots stay consistent.
            int resultCount = results?.Length ?? 0;

            // This must run before any insertion, because it pushes this replicator's summary.
            // Child expansions attach to it, and it is popped at the end of this method.
            this.InitializeExpansionSummary(resultCount, context);

            // The first result stays in the template region, so only the extra results need new
            // space. For example, 3 results with a Region of 2 insert 4 rows or columns.
            if (resultCount > 1)
            {
                // Insert space equal to total space required to accommodate model results. We pass along
                // a single region worth of space to each replicator and then in ExpandInnerReplicators we create
                // additional contexts as needed accounting for handling multiple results, etc.
                int spaceToInsert = (resultCount - 1) * context.Replicator.Region;
                this.InsertRegionSpace(spaceToInsert, context);

                // Update any pivot cache source ranges on this worksheet
                // that expect the definition prior to the worksheet
                // being expanded.
                foreach (SharedPivotCacheDefinition spcd in ExecutionContext.Instance.PivotCacheDefinitions)
                {
                    ExcelRangeBase spcdSource = spcd.GetSourceRangeAddress();
                    if (spcdSource != null && spcdSource.Worksheet != null && spcdSource.Worksheet.Name == this.Worksheet.Name)
                    {
                        // Pivot sources on this sheet are widened so they still cover the data
                        // after the insertion.
                        ExcelRangeBase newSource = context.Replicator.Type == FunctionType.ColumnReplicator
                            ? EPPlusUtility.AddColumn(spcdSource, context.MappedColumn + context.Replicator.Region, spaceToInsert)
                            : EPPlusUtility.AddRow(spcdSource, context.MappedRow + context.Replicator.Region, spaceToInsert);
                        spcd.SetSourceRangeAddress(this.Worksheet, newSource.Address);
                    }
                }

                for (int i = 1; i < resultCount; i++)
                {
                    object result = results[i];
                    // Result i is placed i whole regions past the template. Result 0 is never
                    // written here.
                    int shift = i * context.Replicator.Region;

                    // Generate total number of region spaces.
                    this.CopyRegion(shift, context);

                    this.WriteResult(result, shift, context);

                    // Store each replicator instance's offset so we can properly construct child replicator instances.
                    currentReplicatorResultOffsets.Add(shift);
                }

                // Update chart ranges.
                this.ModifyExcelDrawingDataRange(context, spaceToInsert);
            }

            // Expanders have to go this way because each inner replicator instance needs to be
            // expanded relative to each outer replicator instance. This is necessary because
            // each instance could have different values. This creates a DAG. E.g.
            //
            // @HR(3)
            // @INC(@VR(Sheet2!A1:B2))
            // @INC(@VC(Sheet2!A1:B2))
            //
            // At the end of evaluation E1=1, E2=2, E3=5, E4=6. Expanding the Excel sheet
            // depends on knowing which evaluation result is associated with which replicator
            // instance. Because of this relationship and the fact that each replicator may
            // desire different regions of data included in the worksheet, expansion
            // must occur in all possibilities.
            //
            // After expansion, the above example looks like this:
            //
            // A   B   C   D
            // 1   2   0   0  <------- HRExpression, child: VRExpression, sibling HRExpression's St
            // 2   3   5   6  <------- HRExpression, child: VCExpression, sibling HRExpression's St
            // 3   4   0   0
            //
            // (1) HRExpansion(startingRowsToCopy=3, 3 results, 0 shift, child: VRExpression)
            //      Result: VRExpansion(1 result, 0 shift) PASS, Result: VCExpansion(0 results) STOP
            // (2) HRExpansion(startingRowsToCopy=3, 3 results, 2 shift, child: VCExpression) -- shift 2 for VCExpression
            //      Result: VCExpansion(2 results, 2 shift) PASS, Result: VRExpansion(1 result, 0 shift) PASS
            //      expand VRExpansion: result = VRExpansion(1 result, 0 shift)
            //      result = VRExpansion(1 result, 0 shift, sibling ((2)) HRExpansion's shift (2))
            // (3) HRExpansion(startingRowsToCopy=3, 3 results, 4 shift, child: VCExpression) -- shift 4 for VCExpression
            //      Result: VCExpansion(2 results, 4 shift) PASS, Result: VRExpansion(1 result, 0) PASS
            //      expand VRExpansion: result = VRExpansion(1 result, 0 shift)
            //      result = VRExpansion(1 result, 0 shift, sibling ((3)) HRExpansion's shift (4))
            //
            // Summary:
            // HR A1:B2
            //  Index: 2 HR A1:B2 TotalSize: 4 ResultCount: 4
            //  Children:
            //    Index: 4 VR A1:B2 TotalSize: 1 ResultCount: 0 Shift: 0
            //    Index: 4 VC C1:D2 TotalSize: 2 ResultCount: 2 Shift: 2
            //    Index: 5 VR A1:B2 TotalSize: 1 ResultCount: 0
            //    Index: 4 VC C1:D2 TotalSize: 2 ResultCount: 2 Shift: 4

            int innerExpansionShift = this.ExpandInnerReplicators(context, currentReplicatorResultOffsets);

            // This pop matches the push in InitializeExpansionSummary, so that later siblings
            // attach to the correct parent summary.
            ExecutionContext.Instance.SheetSummaries[Worksheet.Name].ExpansionStack.Pop();
            // The returned value is the total growth caused by this replicator: its own last copy
            // offset plus the growth of its children.
            return innerExpansionShift + currentReplicatorResultOffsets.LastOrDefault();
        }

        private void ModifyExcelDrawingDataRange(RangeReplicationContext context, int newRegionSpace)
        {
            ExcelWorksheet worksheet = ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets[Worksheet.Name];
            if (worksheet.Drawings.Count > 0)
            {
                int index = 0;
                // Drawings after the first are laid out end to end, each starting where the
                // previous drawing's To anchor ended.
                int constColumn = worksheet.Drawings.First().To.Column;
                int constRow = worksheet.Drawings.First().To.Row;
                foreach (ExcelDrawing drawing in worksheet.Drawings)
                {
                    var chart = EPPlusUtility.GetTopLevelDrawingType(drawing) as ExcelChart;
                    if (chart != null)
                        this.ModifyExcelChartRange(chart, newRegionSpace, context);

                    // Increase replicated drawing positions to accommodate replicated regions.
                    if (index > 0)
                    {
                        if (context.Replicator.Type == FunctionType.ColumnReplicator)
                        {
                            int columnDiff = drawing.To.Column - drawing.From.Column;
                            // The anchors are set through EPPlusUtility.SetProperty, keeping each
                            // drawing's width in columns.
                            EPPlusUtility.SetProperty(drawing.From.GetType(), drawing.From, "Column", constColumn);
                            EPPlusUtility.SetProperty(drawing.To.GetType(), drawing.To, "Column", drawing.From.Column + columnDiff);
                        }
                        else if (context.Replicator.Type == FunctionType.RowReplicator)
                        {
                            int rowDiff = drawing.To.Row - drawing.From.Row;
                            EPPlusUtility.SetProperty(drawing.From.GetType(), drawing.From, "Row", constRow);
                            EPPlusUtility.SetProperty(drawing.To.GetType(), drawing.To, "Row", drawing.From.Row + rowDiff);
                        }
                    }

                    index++;
                    constColumn = drawing.To.Column;
                    constRow = drawing.To.Row;
                }
            }
        }

        /// <summary>
        /// Expands the inner replicators of a replicator. The context parameter contains information about parent replicators.
        /// </summary>
        /// <param name="parentContext">The parent replicator context.</param>
        /// <param name="currentReplicatorResultOffsets">The current replicator result offsets.</param>
        /// <returns>The total replicator shift.</returns>
        private int ExpandInnerReplicators(RangeReplicationContext parentContext, List<int> currentReplicatorResultOffsets)
        {
            if (parentContext.Replicator.ChildReplicators.Count == 0)
                return 0;

            var childReplicatorResultOffsets = new Dictionary<int, int>();
            RangeReplicationContext siblingContext;
            int shift = 0;
            int siblingShift = 0;
            int siblingIndex = 0;
            // The parent's offset from its template position is applied to every child context.
            int parentReplicatorShift = this.GetShift(parentContext);

            for (int childReplicatorIndex = 0; childReplicatorIndex < parentContext.Replicator.ChildReplicators.Count; childReplicatorIndex++)
            {
                ReplicatorModel itChildReplicator = parentContext.Replicator.ChildReplicators[childReplicatorIndex];
                RangeReplicationContext childContext = this.CreateChildContext(parentContext, itChildReplicator, parentReplicatorShift, shift, childReplicatorIndex);

                // Expand current child replicator, accounting for the parent replicator's result
                int currentReplicatorShift = this.ExpandCurrentReplicator(childContext);
                childReplicatorResultOffsets.Add(childReplicatorIndex, currentReplicatorShift);

                // Iterate our shift so we can accommodate expanding the current replicator.
                shift += childReplicatorResultOffsets[childReplicatorIndex];

                // We are left to handle any sibling replicators that need expansions. These siblings need
                // to be expanded relative to each parent replicator instance. If there are no parent replicators
                // siblings cannot be expanded again.
                for (int i = currentReplicatorResultOffsets.Count - 1; i >= 0; i--)
                {
                    // Sibling slots follow the layout of the summary's Children: result (i+1)
                    // times the child count, plus the child position.
                    siblingIndex = parentContext.Replicator.ChildReplicators.Count * (i + 1) + childReplicatorIndex;
                    // Only siblings in earlier slots push this instance. Slots are numbered in
                    // layout order, so an earlier slot number means an earlier position.
                    siblingShift = childReplicatorResultOffsets.Sum(s => s.Key < siblingIndex ? s.Value : 0) + parentReplicatorShift;
                    siblingContext = this.CreateChildContext(parentContext, itChildReplicator, currentReplicatorResultOffsets[i], siblingShift, siblingIndex);
                    // The copies are processed from the last result back to the first, so
                    // expanding one copy does not move the copies still waiting to be processed.
                    childReplicatorResultOffsets.Add(siblingIndex, this.ExpandCurrentReplicator(siblingContext));
                }
            }

            // The total growth of all child instances, used by the caller to shift later content.
            return childReplicatorResultOffsets.Sum(s => s.Value);
        }

        protected abstract void InitializeExpansionSummary(int resultCount, RangeReplicationContext context);

        /// <summary>
        /// Inserts space at the replicators mapped location for the calculated spaces needed.
        /// </summary>
        /// <param name="spaceToInsert">The space to insert.</param>
        /// <param name="context">The context.</param>
        protected abstract void InsertRegionSpace(int spaceToInsert, RangeReplicationContext context);

        /// <summary>
        /// Writes a result to the worksheet given a contextual shift.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="shift">The shift.</param>
        /// <param name="context">The context.</param>
        protected abstract void WriteResult(object result, int shift, RangeReplicationContext context);

        /// <summary>
        /// Copies a region to a new shifted location and sets any tagging, etc.
        /// </summary>
        /// <param name="shift">The shift.</param>
        /// <param name="context">The context.</param>
        protected abstract void CopyRegion(int shift, RangeReplicationContext context);

        protected abstract RangeReplicationContext CreateChildContext(RangeReplicationContext parentContext, ReplicatorModel replicator, int currentReplicatorResultOffset, int siblingShift, int siblingIndex);

        protected abstract int GetShift(RangeReplicationContext context);

        protected abstract void ModifyExcelChartRange(ExcelChart chart, int newRegionSpace, RangeReplicationContext context);
        #endregion

        #region Helpers
        /// <summary>
        /// Encapsulates the required information needed to expand a replicator.
        /// </summary>
        protected class RangeReplicationContext
        {
            public ReplicatorModel Replicator { get; }

            public int MappedRow { get; }

            public int MappedColumn { get; }

            public int RowShift { get; }

            public int ColumnShift { get; }

            public int SiblingIndex { get; }

            public RangeReplicationContext(ReplicatorModel replicator, int mappedRow, int mappedColumn, int siblingIndex = 0)
            {
                // Worksheet indices start at 1. The exception carries the parameter name as its
                // message.
                if (mappedRow < 1)
                    throw new ArgumentException(nameof(mappedRow));

                if (mappedColumn < 1)
                    throw new ArgumentException(nameof(mappedColumn));

                Replicator = replicator ?? throw new ArgumentNullException(nameof(replicator));

                this.MappedRow = mappedRow;
                this.MappedColumn = mappedColumn;
                // RowShift and ColumnShift record how far this instance has moved from its
                // template position, so that children inherit the offset.
                this.RowShift = mappedRow - replicator.Row;
                this.ColumnShift = mappedColumn - replicator.Column;
                this.SiblingIndex = siblingIndex;
            }
        }
        #endregion
    }
}
