/*
 * Finds column replicators in a worksheet and queues them for processing one at a time. A
 * replicator is a cell whose formula starts with =NL("Columns or =GL("Columns. PopulateReplicators
 * scans the used range left to right and builds a flat list in which each top-level replicator is
 * followed depth-first by its nested ones. MoveNext takes replicators from the front of that list.
 * ExpandCurrent then places shifted copies of the current replicator's nested replicators back
 * into the list, so later MoveNext calls return them too.
 */
using System.Linq;
using System.Collections.Generic;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Enums;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Excel.Shared.Replication;
using TalbeTia;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Framework
{
    internal class ColumnReplicationManager : ReplicationManager
    {
        /// <summary>
        /// Holds the replicator most recently taken by MoveNext; it is null before the first call
        /// and again once the list is exhausted.
        /// </summary>
        public new ColumnReplicator Current { get; private set; }

        public new IEnumerable<ColumnReplicator> Replicators => ColumnReplicators;

        /// <summary>
        /// Pending replicators in processing order; the list is created by PopulateReplicators, so
        /// MoveNext and ExpandCurrent depend on it having run.
        /// </summary>
        private List<ColumnReplicator> ColumnReplicators { get; set; }

        public ColumnReplicationManager(JetWorksheet sheet) : base(sheet)
        {
        }

        public override bool MoveNext()
        {
            // Releases the previous replicator's cell before advancing; on the first call Current
            // is null and nothing is disposed.
            Current?.Cell.Dispose();

            if (ColumnReplicators.Count > 0)
            {
                Current = ColumnReplicators[0];
                // Removing the front element means each queued replicator is returned exactly
                // once.
                ColumnReplicators.RemoveAt(0);

                return true;
            }
            Current = null;
            return false;
        }

        public override void ExpandCurrent(object[] values)
        {
            Current.Expand(values);
            if (Current.Children.Count > 0)
            {
                // The first value reuses the existing children in place, and each further value i
                // gets copies shifted by Region * i columns; with Region 3 and three values the
                // offsets are 3 and 6, and with zero or one value nothing is copied.
                for (int i = 1; i <= values.Length - 1; i++)
                {
                    // A null parent keeps the first-level copies off Current's Children, while
                    // deeper copies are attached to their copied parents.
                    CopyChildReplicators(Current, Current.Info.Region * i, null);
                }
            }
        }

        protected override void PopulateReplicators()
        {
            ColumnReplicators = new List<ColumnReplicator>();
            using (var usedRange = Worksheet.UsedRange)
            {
                var replicator = FindColumnReplicator(usedRange);
                while (replicator != null)
                {
                    ColumnReplicators.Add(replicator);
                    // Limits the nested search to the replicator's own columns, so only
                    // replicators inside it become its children.
                    using (var searchRange = GetNestedReplicatorRange(replicator))
                    {
                        PopulateChildReplicators(searchRange, replicator);

                        // starting from the next column after this replicator's not-yet-populated "replicant"
                        var nestedSearchRange = GetReplicatorSearchRange(replicator);
                        replicator = FindColumnReplicator(nestedSearchRange);
                    }
                }
            }
        }

        protected override void ValidateRegion(RangeReplicator parent, RangeReplicator child)
        {
            // Column + Region is the first column past a replicator, so a child must not end
            // beyond its parent; with parent column 2, region 5 (end 7) and child column 5, region
            // 3 (end 8), this throws.
            if (parent != null && child.Cell.Column + child.Info.Region > parent.Cell.Column + parent.Info.Region)
                throw new BelroTiaException(string.Format(StringResources.InvalidNestedReplicatorMessage, Worksheet.Name, child.Cell.GetAddress()));
        }

        void CopyChildReplicators(ColumnReplicator replicator, int offset, ColumnReplicator parent)
        {
            foreach (var child in replicator.Children)
            {
                var newChild = new ColumnReplicator((JetRange)child.Cell.ReplicationOffset(0, offset), JetSettings.Instance.PreserveConditionalFormatting);
                var position = ColumnReplicators.IndexOf(child);
                // Inserting just after the original child keeps the copy ahead of the original's
                // later siblings; when several offsets are copied, the most recent copy sits
                // first.
                ColumnReplicators.Insert(position + 1, newChild);
                parent?.Children.Add(newChild);
                // Recursing with the same offset copies the child's whole subtree, hanging each
                // copy under its copied parent.
                CopyChildReplicators(child, offset, newChild);
            }
        }

        JetRange GetReplicatorSearchRange(ColumnReplicator replicator)
        {
            var col = replicator.Cell.Column + replicator.Info.Region;
            // A null range makes FindColumnReplicator return null, which ends the top-level loop
            // in PopulateReplicators.
            if (col > LastColumn)
                return null;
            var address = ExcelReference.GetString(string.Empty, FirstRow, col, false, false) + ":" +
                          ExcelReference.GetString(string.Empty, LastRow, LastColumn, false, false);

            return Worksheet.GetRange(address);
        }

        JetRange GetNestedReplicatorRange(ColumnReplicator replicator)
        {
            var col = replicator.Cell.Column;
            if (col > LastColumn)
                return null;
            // The range is inclusive, so column 3 with Region 4 spans columns 3 to 6.
            var lastCol = col + replicator.Info.Region - 1;
            var address = ExcelReference.GetString(string.Empty, FirstRow, col, false, false) + ":" +
                          ExcelReference.GetString(string.Empty, LastRow, lastCol, false, false);

            return Worksheet.GetRange(address);
        }

        private ColumnReplicator FindColumnReplicator(IJetRange searchRange)
        {
            // The search runs down columns and returns null when the range is null or no cell
            // matches either prefix.
            var first = searchRange?.FastFindStartsWith(SearchDirection.DownColumns, "=NL(\"Columns", "=GL(\"Columns")?.FirstOrDefault();

            if (first == null)
                return null;

            return new ColumnReplicator((JetRange)first, true, JetSettings.Instance.PreserveConditionalFormatting);
        }

        void PopulateChildReplicators(JetRange searchRange, ColumnReplicator parent)
        {
            // Only this first search is given the parent's row and column as a start position;
            // later searches use fresh ranges that begin after the previous child.
            IJetRange child = searchRange.FastFindStartsWith(SearchDirection.DownColumns, parent.Cell.Row, parent.Cell.Column, "=NL(\"Columns", "=GL(\"Columns").FirstOrDefault();

            while (child != null)
            {
                var childReplicator = new ColumnReplicator((JetRange)child, true, JetSettings.Instance.PreserveConditionalFormatting);

                // Throws before the child is recorded, so an overflowing child never enters the
                // list.
                ValidateRegion(parent, childReplicator);
                parent.Children.Add(childReplicator);
                ColumnReplicators.Add(childReplicator);

                searchRange = GetNestedReplicatorRange(childReplicator);
                // Recursing before looking for siblings puts a child's own nested replicators
                // directly after it in the list.
                PopulateChildReplicators(searchRange, childReplicator);

                // childEndCol is the first column after the child and parentEndCol is the parent's
                // last column; with parent column 2, region 6 (end 7) and child column 3, region
                // 2, the next search covers columns 5 to 7, and a child reaching the parent's last
                // column stops the loop.
                var childEndCol = childReplicator.Cell.Column + childReplicator.Info.Region;

                var parentEndCol = parent.Cell.Column + parent.Info.Region - 1;
                if (childEndCol <= parentEndCol)
                {
                    var address = ExcelReference.GetString(string.Empty, FirstRow, childEndCol, false, false) + ":" +
                                  ExcelReference.GetString(string.Empty, LastRow, parentEndCol, false, false);
                    searchRange = Worksheet.GetRange(address);
                    child = searchRange.FastFindStartsWith(SearchDirection.DownColumns, "=NL(\"Columns", "=GL(\"Columns").FirstOrDefault();
                }
                else
                {
                    child = null;
                }
            }
        }

    }
}
