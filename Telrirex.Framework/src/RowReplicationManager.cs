/*
 * Finds the cells on a worksheet whose formulas start with a row-replication marker, builds one
 * ordered list of replicators, and hands them out one at a time. PopulateReplicators scans the
 * used range for the first marker, gathers the markers nested inside its row region depth-first,
 * then resumes the scan below that region. MoveNext takes replicators from the front of the list
 * and disposes the one it replaces. ExpandCurrent expands the current replicator and inserts
 * shifted copies of its descendants into the list, so each repeated block gets replicators of its
 * own.
 */
using Telrirex.Excel;
using Telrirex.Excel.Shared.Replication;
using System.Collections.Generic;
using TalbeTia;
using System.Linq;
using GartaDex;
using JetExcelShared = Telrirex.Excel.Shared;
using ExcelInterfaces = Telrirex.Excel.Shared.Interfaces;
using Telrirex.Excel.Shared.Enums;
using GartaDex.Resources;

namespace Telrirex.Framework
{
    internal class RowReplicationManager : ReplicationManager
    {
        /// <summary>
        /// Replicator being processed, set by MoveNext; it is null again once the list runs out.
        /// </summary>
        public RowReplicator Current { get; private set; }
        public IEnumerable<RowReplicator> Replicators { get { return RowReplicators; } }
        /// <summary>
        /// Pending replicators in worksheet order, each followed by its descendants; MoveNext
        /// removes from the front and CopyChildReplicators inserts into it.
        /// </summary>
        private List<RowReplicator> RowReplicators { get; set; }

        public RowReplicationManager(JetWorksheet sheet)
            : base(sheet)
        {
        }

        public override bool MoveNext()
        {
            // The previous replicator is disposed here, so a reference kept from Current is not
            // usable after the next call.
            Current?.Dispose();
            if (RowReplicators.Count > 0)
            {
                Current = RowReplicators[0];
                RowReplicators.RemoveAt(0);
                return true;
            }

            Current = null;
            return false;
        }

        /// <summary>
        /// Expands the current replicator and copies any child replicators.
        /// </summary>
        public override void ExpandCurrent(object[] values)
        {
            Current.Expand(values);

            if (Current.Children.Count > 0)
            {
                // Block 0 keeps the original children, so copies start at i = 1; with 3 values and
                // a region of 4 rows the copies sit 4 and 8 rows below the originals.
                for (int i = 1; i <= values.Length - 1; i++)
                {
                    // Top-level copies get no parent; only their own nested copies are linked to
                    // them.
                    CopyChildReplicators(Current, Current.Info.Region * i, null);
                }
            }
        }

        protected override void PopulateReplicators()
        {
            RowReplicators = new List<RowReplicator>();
            // The used range is disposed once the whole scan is done.
            using (ExcelInterfaces.IJetRange usedRange = Worksheet.UsedRange)
            {
                RowReplicator replicator = FindRowReplicator(usedRange);
                while (replicator != null)
                {
                    RowReplicators.Add(replicator);
                    // The nested range covers the replicator's own region rows across all columns
                    // from FirstColumn to LastColumn.
                    using (JetRange nestedReplicatorRange = GetNestedReplicatorRange(replicator))
                    {
                        PopulateChildReplicators(nestedReplicatorRange, replicator);
                        // Searching resumes on the first row after the region; the range is null
                        // past LastRow, FindRowReplicator then returns null and the loop ends.
                        JetRange searchRange = GetReplicatorSearchRange(replicator);
                        replicator = FindRowReplicator(searchRange);
                    }
                }
            }
        }

        protected override void ValidateRegion(RangeReplicator parent, RangeReplicator child)
        {
            // A child must end inside its parent's region: a parent at row 5 with region 10 ends
            // before row 15, so a child at row 12 with region 4 (reaching 16) throws. A null
            // parent is not checked.
            if (parent != null && child.Cell.Row + child.Info.Region > parent.Cell.Row + parent.Info.Region)
            {
                throw new BelroTiaException(string.Format(StringResources.InvalidNestedReplicatorMessage, Worksheet.Name, child.Cell.GetAddress()));
            }
        }

        private void CopyChildReplicators(RowReplicator replicator, int offset, RowReplicator parent)
        {
            foreach (RowReplicator childReplicator in replicator.Children)
            {
                // The copy is the child's cell shifted down by offset rows.
                RowReplicator newCopy = new RowReplicator(childReplicator.Cell.ReplicationOffset(offset, 0), JetSettings.Instance.PreserveConditionalFormatting);
                int index = RowReplicators.IndexOf(childReplicator);
                // Each copy goes right after its original, so a copy made for a later block lands
                // ahead of copies made earlier.
                RowReplicators.Insert(index + 1, newCopy);
                parent?.Children.Add(newCopy);
                // Recursing copies the grandchildren with the same offset and links them to the
                // new copy.
                CopyChildReplicators(childReplicator, offset, newCopy);
            }
        }

        private JetRange GetReplicatorSearchRange(RowReplicator replicator)
        {
            // First row after the region: a replicator at row 5 with region 3 gives row 8.
            int lastReplicatorRow = replicator.Cell.Row + replicator.Info.Region;

            if (lastReplicatorRow > LastRow)
            {
                return null;
            }
            string rangeReference = ExcelReference.GetString(string.Empty, lastReplicatorRow, FirstColumn, false, false) + ":" + ExcelReference.GetString(string.Empty, LastRow, LastColumn, false, false);
            return Worksheet.GetRange(rangeReference);
        }

        private JetRange GetNestedReplicatorRange(RowReplicator replicator)
        {
            int firstRow = replicator.Cell.Row;
            if (firstRow > LastRow)
            {
                return null;
            }
            // Last row inside the region: row 5 with region 3 covers rows 5 to 7, including the
            // replicator's own row.
            int lastRow = firstRow + replicator.Info.Region - 1;
            string rangeReference = ExcelReference.GetString(string.Empty, firstRow, FirstColumn, false, false) + ":" + ExcelReference.GetString(string.Empty, lastRow, LastColumn, false, false);
            return Worksheet.GetRange(rangeReference);
        }

        private RowReplicator FindRowReplicator(ExcelInterfaces.IJetRange searchRange)
        {
            // A null range yields null; otherwise the first cell, searching across rows, whose
            // formula starts with either marker.
            ExcelInterfaces.IJetRange replicatorCell = searchRange?.FastFindStartsWith(SearchDirection.AcrossRows, new[] { "=NL(\"Rows", "=GL(\"Rows" })?.FirstOrDefault();
            return replicatorCell == null ? null : new RowReplicator(replicatorCell, true, JetSettings.Instance.PreserveConditionalFormatting);
        }

        private void PopulateChildReplicators(JetRange searchRange, RowReplicator parent)
        {
            // The parent's row and column are passed to the search because the range includes the
            // parent's own row.
            ExcelInterfaces.IJetRange childRangeSearchResult = searchRange.FastFindStartsWith(SearchDirection.AcrossRows, parent.Cell.Row, parent.Cell.Column, new[] { "=NL(\"Rows", "=GL(\"Rows" }).FirstOrDefault();
            while (childRangeSearchResult != null)
            {
                RowReplicator child = new RowReplicator(childRangeSearchResult, true, JetSettings.Instance.PreserveConditionalFormatting);
                ValidateRegion(parent, child);
                parent.Children.Add(child);
                RowReplicators.Add(child);
                searchRange = GetNestedReplicatorRange(child);
                // The recursion runs before the next sibling is sought, so descendants follow
                // their child in RowReplicators.
                PopulateChildReplicators(searchRange, child);
                int childLastRow = child.Cell.Row + child.Info.Region;
                int lastRow = parent.Cell.Row + parent.Info.Region - 1;
                if (childLastRow <= lastRow)
                {
                    // The search continues below the child up to the parent's last row: parent at
                    // row 2 with region 10 ends at row 11, and a child at row 4 with region 3
                    // leaves rows 7 to 11.
                    string newSearchRange = ExcelReference.GetString(string.Empty, childLastRow, FirstColumn, false, false) + ":" + ExcelReference.GetString(string.Empty, lastRow, LastColumn, false, false);
                    searchRange = Worksheet.GetRange(newSearchRange);
                    childRangeSearchResult = searchRange.FastFindStartsWith(SearchDirection.AcrossRows, new[] { "=NL(\"Rows", "=GL(\"Rows" }).FirstOrDefault();
                }
                else
                {
                    // The child reaches the end of the parent's region, so no rows are left to
                    // search.
                    childRangeSearchResult = null;
                }
            }
        }
    }
}
