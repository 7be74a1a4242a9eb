using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using OfficeOpenXml;

namespace PririNor.Engine
{
    /// <summary>
    /// Stores data relevant to mapping key replicator model rows and
    /// columns to their mapped counterparts on the Excel Worksheet after
    /// replicator has completed. All row and column indices start at 1.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = @"SheetSummary", Namespace = "http://BelroTia/Nimbus/Schemas/2015/3")]
    internal class SheetSummary
    {
        #region Data
        /// <summary>
        /// Gets or sets the collection of expansion summaries created by column replicators.
        /// Used to map model column indices to Excel Worksheet column indices.
        /// </summary>
        private Collection<ExpansionSummary> ColumnExpansionSummaries { get; set; } = new Collection<ExpansionSummary>();

        /// <summary>
        /// Gets or sets the collection of expansion summaries created by row replicators.
        /// Used to map model row indices to Excel Worksheet row indices.
        /// </summary>
        private Collection<ExpansionSummary> RowExpansionSummaries { get; set; } = new Collection<ExpansionSummary>();
        #endregion

        #region Construction
        /// <summary>
        /// Runs after deserialization, where field initializers do not run, so the stack and both
        /// collections would otherwise be null. Any summaries restored by the serializer are
        /// replaced by empty collections here.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            ExpansionStack = new Stack<ExpansionSummary>();
            ColumnExpansionSummaries = new Collection<ExpansionSummary>();
            RowExpansionSummaries = new Collection<ExpansionSummary>();
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether all replicators have completed
        /// their expansions. Required to accurately map Excel Worksheet address ranges.
        /// </summary>
        public bool ExpansionsComplete { get; set; }

        /// <summary>
        /// Gets the readonly collection of expansion summaries created by column replicators.
        /// </summary>
        public IReadOnlyList<ExpansionSummary> ColumnExpansionSummariesReadOnly => ColumnExpansionSummaries;

        /// <summary>
        /// Gets the readonly collection of expansion summaries created by row replicators.
        /// </summary>
        public IReadOnlyList<ExpansionSummary> RowExpansionSummariesReadOnly => RowExpansionSummaries;

        /// <summary>
        /// Gets or sets the stack containing column and row expansion summaries
        /// created as a model is being expanding into an Excel Worksheet.
        /// </summary>
        public Stack<ExpansionSummary> ExpansionStack { get; set; } = new Stack<ExpansionSummary>();

        /// <summary>
        /// Adds the expansion summary to the expansion summaries collection.
        /// </summary>
        /// <param name="expansionSummary">The expansion summary to add.</param>
        public void AddColumnExpansionSummary(ExpansionSummary expansionSummary)
        {
            // Null is rejected here because AddExpansionSummary reads the summary's Index while
            // sorting it in.
            if (expansionSummary == null)
                throw new ArgumentNullException(nameof(expansionSummary));

            AddExpansionSummary(this.ColumnExpansionSummaries, expansionSummary);
        }

        /// <summary>
        /// Adds the expansion summary to the expansion summaries collection.
        /// </summary>
        /// <param name="expansionSummary">The expansion summary to add.</param>
        public void AddRowExpansionSummary(ExpansionSummary expansionSummary)
        {
            if (expansionSummary == null)
                throw new ArgumentNullException(nameof(expansionSummary));

            AddExpansionSummary(this.RowExpansionSummaries, expansionSummary);
        }

        /// <summary>
        /// Gets the potential shifts in mapped index positions caused by a column replicator inserting column regions.
        /// The number of potential shifts depends on whether an index position falls within the region marked by a replicator.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>Potential shifts.</returns>
        public IEnumerable<int> GetColumnShifts(int column) =>
            this.GetExpansionIndexShifts(this.ColumnExpansionSummaries, column);

        /// <summary>
        /// Gets the potential shifts in mapped index positions caused by a row replicator inserting row regions.
        /// The number of potential shifts depends on whether an index position falls within the region marked by a replicator.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>Potential shifts.</returns>
        public IEnumerable<int> GetRowShifts(int row) =>
            this.GetExpansionIndexShifts(this.RowExpansionSummaries, row);

        /// <summary>
        /// Gets the expanded index position of the specified column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>The mapped column.</returns>
        public int MapColumn(int column) =>
            this.MapIndex(this.ColumnExpansionSummaries, column);

        /// <summary>
        /// Gets the expanded index position of the specified row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>The mapped row.</returns>
        public int MapRow(int row) =>
            this.MapIndex(this.RowExpansionSummaries, row);

        /// <summary>
        /// Gets the expanded Excel Worksheet address ranges for the specified original model
        /// contiguous address. If replicator have performed expansions, the mapped address
        /// ranges will accurately reflect the contiguous range in and null locations will be
        /// excluded. If the specified address has not been split by replicator, only a single
        /// mapped address normally offset from the original address will be returned.
        /// </summary>
        /// <param name="address">The address to map.</param>
        /// <returns>The mapped address or non-contiguous Excel ranges.</returns>
        /// <exception cref="InvalidOperationException">
        /// Invalid Map call, replicators have not completed expansions.
        /// </exception>
        public IEnumerable<ExcelAddress> MapRange(ExcelAddress address)
        {
            // The row and column collections are only final once every replicator has finished.
            // Mapping earlier could give positions that later insertions move.
            if (!this.ExpansionsComplete)
                throw new InvalidOperationException("Address ranges cannot be accurately mapped until all replicator expansions have completed.");

            // Each axis is mapped on its own, and the result is the cross product of row ranges
            // and column ranges. For example, two row ranges and three column ranges give six
            // addresses.
            IEnumerable<Tuple<int, int>> rows = this.GetRowRanges(address.Start.Row, address.End.Row);
            IEnumerable<Tuple<int, int>> columns = this.GetColumnRanges(address.Start.Column, address.End.Column);

            var mappedRanges = new List<ExcelAddress>();
            foreach (Tuple<int, int> mappedRow in rows)
            {
                foreach (Tuple<int, int> mappedColumn in columns)
                {
                    mappedRanges.Add(new ExcelAddress(mappedRow.Item1, mappedColumn.Item1, mappedRow.Item2, mappedColumn.Item2));
                }
            }

            return mappedRanges;
        }

        /// <summary>
        /// Gets the potential shifts in mapped index positions caused by a replicator inserting column regions.
        /// The number of potential shifts depends on whether an index position falls within the region marked by a replicator.
        /// </summary>
        /// <param name="expansionSummaries">The expansion summaries.</param>
        /// <param name="index">The index.</param>
        /// <returns>Potential shifts.</returns>
        private IEnumerable<int> GetExpansionIndexShifts(IEnumerable<ExpansionSummary> expansionSummaries, int index)
        {
            ExpansionSummary expansionSummary = null;
            // This starting value is never used, because the out parameter always overwrites it
            // before it is read.
            int shift = 1;

            bool expansionExists = this.TryFindExpansionSummaryThatContainsIndex(expansionSummaries, index, out expansionSummary, out shift);
            // When the index lies before the summary that was found, or no summary contains it,
            // the only shift is the total from the summaries entirely before it.
            if (expansionExists == false || index < expansionSummary.Index)
                return new[] { shift };

            // The index falls inside an expanded region, so each copy of that region can give its
            // own shift.
            return this.CalculateAllMappedColumnShifts(expansionSummary, index, ref shift);
        }

        /// <summary>
        /// Maps a model row or column to an Excel Worksheet index position using the data
        /// contained in the supplied expansion summaries. Replicators modify the shift
        /// variable when they expand a region. Hence, the order expansionSummaries are stored
        /// and iterated is key.
        /// </summary>
        /// <param name="expansionSummaries">The expansion summaries.</param>
        /// <param name="index">The index.</param>
        /// <returns>The mapped index.</returns>
        private int MapIndex(IEnumerable<ExpansionSummary> expansionSummaries, int index)
        {
            ExpansionSummary expansionSummary = null;
            int shift = 0;

            if (this.TryFindExpansionSummaryThatContainsIndex(expansionSummaries, index, out expansionSummary, out shift))
            {
                // This is the number of child slots that were reserved (children per result times
                // results) but never filled. Zero means every child was recorded. A positive count
                // below ChildReplicatorCount means only part of one result's children were
                // recorded.
                int remainingSpaceToFill = (expansionSummary.ChildReplicatorCount * expansionSummary.Count) - expansionSummary.Children.Count;

                // Only the first result's children are searched, because the index is a template
                // position and every copy shares the same template layout.
                if (remainingSpaceToFill == 0)
                    return shift + this.MapIndex(expansionSummary.Children.Take(expansionSummary.ChildReplicatorCount), index);
                else if (remainingSpaceToFill > 0 && remainingSpaceToFill < expansionSummary.ChildReplicatorCount)
                    return shift + this.MapIndex(expansionSummary.Children.Take(remainingSpaceToFill), index);
            }

            // Used when no summary contains the index, when a summary is found with other fill
            // counts, or when a summary has no results. The index is then offset only by the
            // expansions before it.
            return index + shift;
        }

        /// <summary>
        /// Tries to find expansion summary that contains the specified index.
        /// </summary>
        /// <param name="expansionSummaries">The expansion summaries.</param>
        /// <param name="index">The index.</param>
        /// <param name="expansionSummary">The resulting expansion summary.</param>
        /// <param name="cumulativeShift">The cumulative shift.</param>
        /// <returns>True if summary found, otherwise false.</returns>
        private bool TryFindExpansionSummaryThatContainsIndex(IEnumerable<ExpansionSummary> expansionSummaries, int index, out ExpansionSummary expansionSummary, out int cumulativeShift)
        {
            expansionSummary = null;
            cumulativeShift = 0;

            // The enumerator is walked by hand so that the last summary examined stays available
            // after the loop ends.
            IEnumerator<ExpansionSummary> expansionSummariesEnum = expansionSummaries.GetEnumerator();
            var anyExpansionSummaries = expansionSummariesEnum.MoveNext();
            if (anyExpansionSummaries)
                expansionSummary = expansionSummariesEnum.Current;

            // Summaries must be sorted by Index for this scan. It stops at the first summary whose
            // region end lies beyond the index, and adds up the shift of every summary passed.
            while (anyExpansionSummaries && index >= expansionSummary.Index + expansionSummary.Region)
            {
                cumulativeShift += expansionSummary.TotalShift();

                // MoveNext() may return false, but leave .Current up to date
                anyExpansionSummaries = expansionSummariesEnum.MoveNext();
                if (anyExpansionSummaries)
                    expansionSummary = expansionSummariesEnum.Current;
            }

            // A summary with zero results counts as not containing the index. Its region still
            // occupies the template but was never copied.
            return anyExpansionSummaries && expansionSummary.Count > 0;
        }

        /// <summary>
        /// Calculates all mapped column shifts for the specified expansion index. If the expansion
        /// index contains child summaries that did not fully expand, a result for each partially
        /// expanded child is included in the result.
        /// </summary>
        /// <param name="expansionSummary">The expansion summary.</param>
        /// <param name="index">The expansion index.</param>
        /// <param name="cumulativeShift">The current cumulative shift.</param>
        /// <returns>The potential column shifts.</returns>
        private IEnumerable<int> CalculateAllMappedColumnShifts(ExpansionSummary expansionSummary, int index, ref int cumulativeShift)
        {
            // A HashSet is used because different copies or children can produce the same shift,
            // and each shift should appear only once.
            var results = new HashSet<int>();

            // If the summary had no results, the current shift is the only potential shift.
            if (expansionSummary.Count == 0)
            {
                // The region was not copied, so there is nothing to branch on.
                results.Add(cumulativeShift);
                return results;
            }

            // If the index is to the left of the region, we can assume no expansion occurred.
            if (index < expansionSummary.Index)
            {
                results.Add(cumulativeShift);
                cumulativeShift += expansionSummary.TotalShift();
                return results;
            }

            // If the index is right of the region, the whole expansion shifts it and
            // this summary contributes no potential shifts of its own.
            if (index >= expansionSummary.Index + expansionSummary.Region)
            {
                cumulativeShift += expansionSummary.TotalShift();
                return results;
            }

            // We are left with the case where our index falls within the middle of
            // an expanded region. Expansion could occur in one the summary children
            // or it may not at all (i.e. the summary contains fewer child summaries than expected).
            for (int resultCount = 0; resultCount < expansionSummary.Count; resultCount++)
            {
                int potentialShiftCount = results.Count;
                // Children are stored in blocks of ChildReplicatorCount per result. For example,
                // with 2 children and result 1, the slots read are 2 and 3.
                for (int j = resultCount * expansionSummary.ChildReplicatorCount; j < (resultCount + 1) * expansionSummary.ChildReplicatorCount; j++)
                {
                    // cumulativeShift is passed by ref, so each child adds its own growth before
                    // the next child is evaluated.
                    var potentialShifts = this.CalculateAllMappedColumnShifts(expansionSummary.Children[j], index, ref cumulativeShift);
                    results.UnionWith(potentialShifts);
                }

                // If our index didn't fall in one of the child summaries, we add
                // our rolling shift as a potential shift.
                if (results.Count == potentialShiftCount)
                    results.Add(cumulativeShift);

                // Stepping one Region moves to the next copy of the region. The step is skipped
                // after the last copy so it is not counted twice.
                if (resultCount + 1 != expansionSummary.Count)
                    cumulativeShift += expansionSummary.Region;
            }

            return results;
        }

        /// <summary>
        /// Adds the expansion summary to the specified summaries collection.
        /// Listing all expansion summaries in a sorted order is key to mapping
        /// model rows and columns accurately.
        /// </summary>
        /// <param name="summaries">The summaries.</param>
        /// <param name="summary">The expansion summary.</param>
        private void AddExpansionSummary(Collection<ExpansionSummary> summaries, ExpansionSummary summary)
        {
            bool added = false;
            // The scan runs from the end, so an append in ascending order costs one comparison.
            // Equal indices are kept in the order they were added.
            for (int i = summaries.Count - 1; i >= 0; i--)
            {
                if (summaries[i].Index <= summary.Index)
                {
                    summaries.Insert(i + 1, summary);
                    added = true;
                    break;
                }
            }

            // This case covers an empty collection and a summary whose Index is smaller than every
            // existing one.
            if (added == false)
                summaries.Insert(0, summary);
        }

        /// <summary>
        /// Gets the contiguous mapped Excel row ranges for the specified model address rows.
        /// </summary>
        /// <param name="startRow">The original model starting row.</param>
        /// <param name="endRow">The original model ending row.</param>
        /// <returns>The mapped row ranges.</returns>
        private IEnumerable<Tuple<int, int>> GetRowRanges(int startRow, int endRow)
        {
            ExpansionSummary expansionSummary;
            int startRowShift;
            int endRowShift;
            // When neither endpoint lies inside an expanded region, the range maps as one block.
            // Because of short-circuit evaluation, the endRow check runs only when startRow was
            // not found.
            if (this.TryFindExpansionSummaryThatContainsIndex(this.RowExpansionSummaries, startRow, out expansionSummary, out startRowShift) == false
                && this.TryFindExpansionSummaryThatContainsIndex(this.RowExpansionSummaries, endRow, out expansionSummary, out endRowShift) == false)
            {
                // In that case each endpoint is offset by the expansions before it.
                return new[] { new Tuple<int, int>(startRow + startRowShift, endRow + endRowShift) };
            }

            // 1048576 is Excel's max rows per worksheet
            var rows = new HashSet<int>();
            // Every row is mapped one at a time, because a single template row can land in several
            // places after expansion.
            for (int row = startRow; row <= endRow; row++)
            {
                foreach (int mappedRow in this.GetRowShifts(row)
                    .Select(rowOffset => row + rowOffset)
                    .Where(mappedRow => mappedRow >= 1 && mappedRow <= ExcelPackage.MaxRows))
                {
                    rows.Add(mappedRow);
                }
            }

            return this.GenerateRanges(rows);
        }

        /// <summary>
        /// Gets the contiguous mapped Excel column ranges for the specified model address columns.
        /// </summary>
        /// <param name="startColumn">The original model starting column.</param>
        /// <param name="endColumn">The original model ending column.</param>
        /// <returns>The mapped column ranges.</returns>
        private IEnumerable<Tuple<int, int>> GetColumnRanges(int startColumn, int endColumn)
        {
            ExpansionSummary expansionSummary;
            int startColumnShift;
            int endColumnShift;
            // Mirrors GetRowRanges for the column summaries.
            if (this.TryFindExpansionSummaryThatContainsIndex(this.ColumnExpansionSummaries, startColumn, out expansionSummary, out startColumnShift) == false
                && this.TryFindExpansionSummaryThatContainsIndex(this.ColumnExpansionSummaries, endColumn, out expansionSummary, out endColumnShift) == false)
            {
                return new[] { new Tuple<int, int>(startColumn + startColumnShift, endColumn + endColumnShift) };
            }

            var columns = new HashSet<int>();
            // Unlike the row path, mapped columns are not limited to the worksheet's column range
            // here.
            for (int column = startColumn; column <= endColumn; column++)
            {
                IEnumerable<int> shifts = this.GetColumnShifts(column);
                foreach (int shift in shifts)
                    columns.Add(column + shift);
            }

            return this.GenerateRanges(columns);
        }

        /// <summary>
        /// Given a collection of contiguous and possibly noncontiguous indices, generates ranges representing
        /// the contiguous collections of indices.
        /// </summary>
        /// <param name="indices">The indices.</param>
        /// <returns>The resulting contiguous ranges.</returns>
        private IEnumerable<Tuple<int, int>> GenerateRanges(IEnumerable<int> indices)
        {
            var ranges = new List<Tuple<int, int>>();

            // The value -1 marks that no run has started yet, so the first index always opens a
            // new run.
            int start = -1;
            int end = -1;

            foreach (int index in indices.OrderBy(r => r))
            {
                // A gap of more than one position ends the current run. For example, the indices
                // 3, 4, 5, 9 give the ranges (3,5) and (9,9).
                if (index > end + 1)
                {
                    if (start > 0)
                        ranges.Add(new Tuple<int, int>(start, end));
                    start = end = index;
                }
                else
                {
                    end = index;
                }
            }

            // The final run is added after the loop. With no indices, this adds (-1,-1).
            ranges.Add(new Tuple<int, int>(start, end));
            return ranges;
        }

        private int CalculateNestedIndexShift(ExpansionSummary summaryWithIndex, int origin, int targetIndex, int offset, int currentIndex)
        {
            // Unfilled child slots each advance the position by one Region.
            for (int i = summaryWithIndex.Children.Count; i < (summaryWithIndex.Count * summaryWithIndex.ChildReplicatorCount); i++)
                currentIndex += summaryWithIndex.Region;

            if (origin + offset >= currentIndex)
            {
                ExpansionSummary child = null;
                foreach (var c in summaryWithIndex.Children)
                {
                    child = c;
                    int size = child.TotalSize();
                    // Stops at the first child whose span reaches the target position, origin plus
                    // offset.
                    if (currentIndex + size >= origin + offset)
                        break;

                    currentIndex += size;
                }

                if (child != null)
                {
                    // Descends into the child only when both origin and targetIndex lie inside its
                    // template region. Otherwise the child's whole shift applies.
                    if (origin >= child.Index && origin < (child.Index + child.Region) && targetIndex >= child.Index && targetIndex < (child.Index + child.Region))
                    {
                        currentIndex += child.Index - summaryWithIndex.Index;
                        return this.CalculateNestedIndexShift(child, origin, targetIndex, offset, currentIndex);
                    }
                    else
                    {
                        return child.TotalShift();
                    }
                }
            }

            return 0;
        }
    }
}
