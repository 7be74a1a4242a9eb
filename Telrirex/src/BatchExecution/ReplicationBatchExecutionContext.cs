/*
 * Keeps one static context for a replication run at three nested levels: workbook, worksheet and
 * row replicator. Begin for a worksheet needs a current context with a report, and Begin for a
 * replicator needs one with a sheet. Each of those two lower levels copies the report from the
 * context it replaces and shares its sheet and named-range caches; a replicator context also takes
 * the enclosing sheet and its batching flags. Current is the context from the latest Begin, and
 * Dispose releases what its own level holds without changing Current.
 */
using System;
using System.Collections.Generic;
using TalbeTia;
using Telrirex.Excel;
using GartaDex;

namespace Telrirex.BatchExecution
{
    internal class ReplicationBatchExecutionContext : IDisposable
    {
        /// <summary>
        /// A replicator must supply at least this many values before it is batched.
        /// </summary>
        private const int BatchOptimizationThreshold = 3;

        /// <summary>
        /// Set only by the Begin methods; each call replaces the previous context.
        /// </summary>
        private static ReplicationBatchExecutionContext myCurrent;

        private Dictionary<string, JetNamedRange> myNames;

        private ReplicatorKey myReplicatorKey;

        private Dictionary<string, JetWorksheet> mySheets;

        public static ReplicationBatchExecutionContext Current
        {
            get
            {
                if (myCurrent == null)
                {
                    throw new InvalidOperationException("You must call Begin before requesting the current context.");
                }

                return myCurrent;
            }
        }

        public JetWorkbook Report { get; private set; }

        public JetWorksheet Sheet { get; private set; }

        public RowReplicator Replicator { get; private set; }

        /// <summary>
        /// Built on first access from Current.Replicator, so a replicator context must be current
        /// at that point.
        /// </summary>
        public ReplicatorKey ReplicatorKey => myReplicatorKey ?? (myReplicatorKey = GetReplicatorKey());

        /// <summary>
        /// ValueCount and ShouldBatchCurrentReplicator are set only by the replicator constructor,
        /// and they stay 0 and false at the other levels.
        /// </summary>
        public int ValueCount { get; }

        public bool ShouldBatchCurrentReplicator { get; }

        private Dictionary<string, JetWorksheet> Sheets
        {
            get
            {
                if (mySheets == null)
                {
                    // Lookups ignore case under the current culture, and two sheets whose names
                    // differ only by case would make Add throw ArgumentException.
                    mySheets = new Dictionary<string, JetWorksheet>(StringComparer.CurrentCultureIgnoreCase);

                    // Only the collection wrapper is disposed here; the worksheets themselves stay
                    // cached until the workbook context's Dispose.
                    using (var worksheets = Report.Worksheets)
                    {
                        foreach (var worksheet in worksheets)
                        {
                            mySheets.Add(worksheet.Name, worksheet);
                        }
                    }
                }

                return mySheets;
            }
        }

        private Dictionary<string, JetNamedRange> Names
        {
            get
            {
                if (myNames == null)
                {
                    myNames = new Dictionary<string, JetNamedRange>(StringComparer.CurrentCultureIgnoreCase);

                    using (var names = Report.Names)
                    {
                        foreach (var name in names)
                        {
                            myNames.Add(name.Name, name);
                        }
                    }
                }

                return myNames;
            }
        }

        private ContextType Type { get; }

        private bool DisableSheetReplicatorBatching { get; }

        private bool SheetInDashboardMode { get; }

        private ReplicationBatchExecutionContext(JetWorkbook report)
        {
            this.Type = ContextType.Workbook;
            this.Report = report;
        }

        private ReplicationBatchExecutionContext(JetWorksheet sheet)
        {
            this.Type = ContextType.Worksheet;

            // This has to run while myCurrent still holds the enclosing context. Begin builds this
            // object before replacing myCurrent, so Current here is still that enclosing context.
            SetReportContextProperties();

            this.Sheet = sheet;

            this.DisableSheetReplicatorBatching = sheet.ContainsTag("DisableReplicatorBatching");
            this.SheetInDashboardMode = sheet.IsInDashboardMode();
        }

        private ReplicationBatchExecutionContext(RowReplicator replicator, int valueCount, string replicatorTable)
        {
            this.Type = ContextType.Replicator;
            SetReportContextProperties();

            this.Sheet = Current.Sheet;
            this.DisableSheetReplicatorBatching = Current.DisableSheetReplicatorBatching;
            this.SheetInDashboardMode = Current.SheetInDashboardMode;
            this.Replicator = replicator;
            this.ValueCount = valueCount;
            // Example: with the setting on and a sheet that is neither tagged nor in dashboard
            // mode, a replicator without children and with 2 values is not batched. With 3 values
            // and a non-empty table name it is.
            this.ShouldBatchCurrentReplicator = JetSettings.Instance.NFValueReplicationEnabled && 
                                                !this.DisableSheetReplicatorBatching && 
                                                !this.SheetInDashboardMode && 
                                                replicator.Children.Count == 0 && 
                                                valueCount >= BatchOptimizationThreshold && 
                                                !string.IsNullOrEmpty(replicatorTable);
        }

        public static IDisposable Begin(JetWorkbook report)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }

            myCurrent = new ReplicationBatchExecutionContext(report);
            return myCurrent;
        }

        public static IDisposable Begin(JetWorksheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

            if (Current.Report == null)
            {
                throw new InvalidOperationException("You must call Begin for the workbook before calling it for a worksheet.");
            }

            myCurrent = new ReplicationBatchExecutionContext(sheet);
            return myCurrent;
        }

        public static IDisposable Begin(RowReplicator replicator, int valueCount, string replicatorTable)
        {
            if (replicator == null)
            {
                throw new ArgumentNullException("replicator");
            }

            if (Current.Sheet == null)
            {
                throw new InvalidOperationException("You must call Begin for the sheet before calling it for a replicator.");
            }

            myCurrent = new ReplicationBatchExecutionContext(replicator, valueCount, replicatorTable);
            return myCurrent;
        }

        public JetWorksheet GetSheet(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (Sheets.TryGetValue(name, out JetWorksheet sheet))
            {
                return sheet;
            }

            // Unlike TryGetNamedRange, an unknown name throws instead of returning false.
            throw new ArgumentOutOfRangeException("name");
        }

        public bool TryGetNamedRange(string name, out JetNamedRange namedRange)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            return Names.TryGetValue(name, out namedRange);
        }

        private ReplicatorKey GetReplicatorKey()
        {
            // Reads the replicator cell and its row region from Current, not from this instance.
            var replicatorKey = new ReplicatorKey(((Replicator)Current.Replicator).Cell.Row, ((Replicator)Current.Replicator).Cell.Column, ((Replicator)Current.Replicator).Info.Region);

            using (var range = Sheet.UsedRange)
            {
                // Covers the region's rows across the whole used width. Example: a replicator at
                // row 5 with Region 3 and a used range ending at column 12 gives row 5, column 1
                // through row 7, column 12.
                var startAddress = ExcelReference.GetString(string.Empty, replicatorKey.Row, 1);
                var endAddress = ExcelReference.GetString(string.Empty, replicatorKey.Row + replicatorKey.Region - 1, range.LastColumn);
                using (var replicatorRange = Sheet.GetRange(startAddress + ":" + endAddress))
                {
                    foreach (var cell in replicatorRange.Cells)
                    {
                        // Each cell object is stored, and the key holding it is disposed with the
                        // replicator context.
                        replicatorKey.RegionCells.Add(new Tuple<int, int>(cell.Row, cell.Column), cell);
                    }

                    replicatorKey.RegionFormulas = replicatorRange.FormulaList;
                }

                return replicatorKey;
            }
        }

        private void SetReportContextProperties()
        {
            this.Report = Current.Report;
            // Shares the enclosing context's caches, loading them there first if still empty.
            this.mySheets = Current.Sheets;
            this.myNames = Current.Names;
        }

        public void Dispose()
        {
            // Only the workbook level disposes the cached sheets and names, because the nested
            // levels share the same dictionaries; disposing them at a nested level would leave the
            // enclosing contexts holding disposed objects.
            switch (Type)
            {
                case ContextType.Workbook:
                    this.Report = null;

                    this.mySheets?.ForEach(s => s.Value.Dispose());
                    this.myNames?.ForEach(n => n.Value.Dispose());

                    this.mySheets = null;
                    this.myNames = null;
                    break;
                case ContextType.Worksheet:
                    // With Sheet nulled, a later Begin for a replicator throws while this context
                    // is still current.
                    this.Sheet = null;
                    break;
                case ContextType.Replicator:
                    this.Replicator = null;

                    this.myReplicatorKey?.Dispose();
                    this.myReplicatorKey = null;
                    break;
            }
        }

        private enum ContextType
        {
            Workbook,
            Worksheet,
            Replicator
        }
    }
}
