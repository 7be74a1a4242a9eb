/*
 * Computes the row and column positions of each region of a budget form sheet from the form's
 * size. The constructor walks down the sheet with CurrentRow, calling the initializer steps in a
 * fixed order. Each step places its cells at the current row and then advances it, so reordering
 * the calls would shift every later region.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Services.Shared.Models.Budgeting
{
    internal class BudgetFormLayout
    {
        public Cell Path                    { get; private set; }
        public Cell BudgetAllocation        { get; private set; }
        public Cell RemainingBudgetAllocation { get; private set; }
        public IEnumerable<Cell> Filters    { get; private set; }
        public Cell Columns                 { get; private set; }
        public Cell Periods                 { get; private set; }
        public IEnumerable<Cell> DimensionSets { get; private set; }
        public Cell BudgetTotal             { get; private set; }
        public Cell Total                   { get; private set; }
        public Cell EntryStart              { get; private set; }
        public Cell EntryEnd                { get; private set; }

        /// <summary>
        /// Next free row, shared by the initializer steps; it only matters during construction.
        /// </summary>
        private int CurrentRow              { get; set; }

        public BudgetFormLayout(int periods, int glAccounts, int filterDimensions, IEnumerable<int> columnDimensions, bool allocation)
        {
            /*
             * Layout:
             *
             * current | path
             * [allocation]
             * [remaining]
             *
             * *filters
             * *columns            *periods    total
             * *dimensionSets      oldValue    new
             *
             * budget total        (entry)     (totals onwards)
             */

            CurrentRow = 2;

            InitializeInformationCells(allocation);

            InitializeFilterCells(filterDimensions);

            InitializeHeaderCells(periods, columnDimensions.Count());

            // Entry values start on the first dimension-set row, in the same column as the first
            // period header.
            EntryStart = new Cell(CurrentRow, columnDimensions.Count() + 3);

            // There is one row per combination of GL account and column dimension. With 2 GL
            // accounts and column dimensions {3, 2}, that is 2*3*2 = 12 rows. With no column
            // dimensions the product defaults to 1, giving one row per GL account.
            InitializeDimensionSetCells(glAccounts * columnDimensions.DefaultIfEmpty(1).Aggregate((a, b) => a * b));

            // take one away from current row as it always goes one extra in initialize dimension set cells
            EntryEnd = new Cell(CurrentRow - 1, EntryStart.Column + periods - 1);

            BudgetTotal = new Cell(CurrentRow, 2);
        }

        private void InitializeInformationCells(bool allocation)
        {
            Path = new Cell(CurrentRow, 2);
            CurrentRow++;

            if (allocation)
            {
                BudgetAllocation = new Cell(CurrentRow, 2);
                CurrentRow++;

                RemainingBudgetAllocation = new Cell(CurrentRow, 2);
                CurrentRow++;
            }

            // Leaves one blank row before the filters.
            CurrentRow++;
        }

        private void InitializeFilterCells(int filterDimensions)
        {
            var filterCells = new List<Cell>();
            for (var i = 0; i < filterDimensions; i++)
            {
                filterCells.Add(new Cell(CurrentRow, 2));
                CurrentRow++;
            }

            Filters = filterCells;

            // The blank separator row is added only when there is at least one filter.
            if (filterDimensions != 0)
                CurrentRow++;
        }

        private void InitializeHeaderCells(int periods, int columnDimensions)
        {
            Columns = new Cell(CurrentRow, 2);
            // Example: with 2 column dimensions, Columns is at column 2 and Periods at column 5;
            // for 12 periods, Total is at column 17.
            Periods = new Cell(CurrentRow, Columns.Column + columnDimensions + 1);
            Total = new Cell(CurrentRow, Periods.Column + periods);

            CurrentRow++;
        }

        private void InitializeDimensionSetCells(int dimensionSets)
        {
            var set = new List<Cell>();

            for (int i = 0; i < dimensionSets; i++)
            {
                set.Add(new Cell(CurrentRow, 2));
                CurrentRow++;
            }

            DimensionSets = set;
        }
    }
}
