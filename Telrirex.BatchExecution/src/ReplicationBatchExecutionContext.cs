using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Excel.Shared.Replication;
using GartaDex;
using System;
using System.Collections.Generic;

namespace Telrirex.BatchExecution
{
	// Context to aid replicator-based batch execution
	//
	// Present contexts :
	//		Workbook : ReplicationBatchExecutionContext(Report)
	//		Sheet : ReplicationBatchExecutionContext(Report.Sheet)
	//		Replicator : ReplicationBatchExecutionContext(Sheet.Replicator)
	//
	//	Sheets and named ranges cannot be added or deleted during the lifetime of the context,
	//	nor can referenced workbook objects be disposed.

	internal class ReplicationBatchExecutionContext : IDisposable
	{
		private enum ContextType
		{
			Workbook,
			Worksheet,
			Replicator
		}

		// This is the number of values that must be replicated before a replicator works for NF batch optimization
		private const int BatchOptimizationThreshold = 3;

		/// <summary>
		/// Each thread keeps its own context chain, so parallel report fills do not see each
		/// other's scopes.
		/// </summary>
		[ThreadStatic]
		private static ReplicationBatchExecutionContext myCurrent;

		private Dictionary<string, ITelrirexWorksheet> mySheets;
		private Dictionary<string, ITelrirexNamedRange> myNames;
		private ReplicatorKey myReplicatorKey;
		// The context that was current on this thread when this one was created.
		private readonly ReplicationBatchExecutionContext myPrevious = myCurrent;


		public static ReplicationBatchExecutionContext Current
		{
			get
			{
				// Throws until Begin has run on this thread.
				return myCurrent ?? throw new InvalidOperationException("You must call Begin before requesting the current context.");
			}
		}

		public ITelrirexWorkbook Report { get; private set; }
		public ITelrirexWorksheet Sheet { get; private set; }
		public RowReplicator Replicator {  get; private set; }


		// This property effectively defines the 'key' for the element being replicated
		// Memoize this, since getting the 'key' can be quite expensive in some cases (e.g. NC Functions Tasks)
		// Invoke only at a time where everything will be in a state conducive to a proper id being invoked,
		//	e.g. not when a replicator is required, but when the region contains only plain values
		// This is wrapped in a getter / setter with the localvar to force lazy "memo" evaluation
		// It is not invoked in the contructor as there are situations where the getter might be called before evaluation context is set,
		// leading to an assert when evaluation context is used - for example in arrays not flagged with RepeatOnRecalc

		public ReplicatorKey ReplicatorKey {  get => myReplicatorKey ?? (myReplicatorKey = GetReplicatorKey()); }

		public int ValueCount { get; }

		public bool ShouldBatchCurrentReplicator { get; }

		private Dictionary<string, ITelrirexWorksheet> Sheets
		{
			get
			{
				if (mySheets != null)
				{
					return mySheets;
				}

				if (Type != ContextType.Workbook)
				{
					return myPrevious.Sheets;
				}

				// Names are compared under the current culture, ignoring case. Two sheets whose
				// names differ only by case would make Add throw.
				mySheets = new Dictionary<string, ITelrirexWorksheet>(StringComparer.CurrentCultureIgnoreCase);

				// The lookup is built once per workbook scope, which is why sheets must not be
				// added or removed while the context lives.
				using (var sheets = Report.Worksheets)
				{
					foreach (var sheet in sheets)
					{
						mySheets.Add(sheet.Name, sheet);
					}
				}
				return mySheets;
			}
		}

		private Dictionary<string, ITelrirexNamedRange> Names
		{
			get
			{
				if (myNames != null)
				{
					return myNames;
				}

				if (Type != ContextType.Workbook)
				{
					return myPrevious.Names;
				}

				myNames = new Dictionary<string, ITelrirexNamedRange>(StringComparer.CurrentCultureIgnoreCase);

				using (var names = Report.Names)
				{
					foreach (var name in names)
					{
						myNames.Add(name.Name, name);
					}
				}

				return myNames;
			}
		}


		ContextType Type { get; }

		// If true, disable replicator batching for the sheet
		private bool DisableSheetReplicatorBatching { get; }

		// If true, replicator batching is enabled
		// (provided it is not explicitly disabled for the sheet or is in dashboard mode)
		private bool NfValueReplicationEnabled { get; }

		// If true, the sheet is in dashboard mode and replicator batching is disabled
		private bool SheetInDashboardMode { get; }


		ReplicationBatchExecutionContext(ITelrirexWorkbook report, bool nfValueReplicationEnabled)
		{
			Type = ContextType.Workbook;
			Report = report;
			NfValueReplicationEnabled = nfValueReplicationEnabled;
		}

		ReplicationBatchExecutionContext(ITelrirexWorksheet sheet, bool nfValueReplicationEnabled)
		{
			Type = ContextType.Worksheet;

			// The dictionaries are shared by reference if the parent has already built them.
			// If it has not, lookups are passed up to the enclosing context.
			SetReportContextProperties();

			Sheet = sheet;
			NfValueReplicationEnabled = nfValueReplicationEnabled;
			DisableSheetReplicatorBatching = sheet.ContainsTag("DisableReplicatorBatching");
			SheetInDashboardMode = sheet.IsInDashboardMode();
		}

		ReplicationBatchExecutionContext(RowReplicator replicator, int valueCount, string replicatorTable, bool nfValueReplicationEnabled)
		{
			Type = ContextType.Replicator;

			SetReportContextProperties();
			// Current still returns the enclosing worksheet context here, because Begin assigns
			// myCurrent only after this constructor returns.
			Sheet = Current.Sheet;

			DisableSheetReplicatorBatching = Current.DisableSheetReplicatorBatching;
			SheetInDashboardMode = Current.SheetInDashboardMode;

			Replicator = replicator;
			ValueCount = valueCount;
			NfValueReplicationEnabled = nfValueReplicationEnabled;

			// All of these conditions must hold for batching. For example, valueCount 2 never
			// batches, while 3 batches only if the replicator has no child replicators and a table
			// name is given.
			ShouldBatchCurrentReplicator = NfValueReplicationEnabled && !DisableSheetReplicatorBatching && !SheetInDashboardMode && replicator.Children.Count == 0 &&
				valueCount >= BatchOptimizationThreshold && !string.IsNullOrEmpty(replicatorTable);
		}

		public static IDisposable Begin(ITelrirexWorkbook report, bool nfValueReplicationEnabled)
		{
			if (report == null)
			{
				throw new ArgumentNullException(nameof(report));
			}

			// Begin replaces the thread's current context. Disposing a context restores the one
			// that was current before it.
			myCurrent = new ReplicationBatchExecutionContext(report, nfValueReplicationEnabled);
			return myCurrent;
		}

		public static IDisposable Begin(ITelrirexWorksheet sheet, bool nfValueReplicationEnabled)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			// Current throws if no workbook context exists, so this check is reached only when one
			// does.
			if (Current.Report == null)
			{
				throw new InvalidOperationException("You must call Begin for the workbook before calling it for a worksheet.");
			}

			myCurrent = new ReplicationBatchExecutionContext(sheet, nfValueReplicationEnabled);
			return myCurrent;
		}
		public static IDisposable Begin(RowReplicator replicator, int valueCount, string replicatorTable, bool nfValueReplicationEnabled)
		{
			if (replicator == null)
			{
				throw new ArgumentNullException(nameof(replicator));
			}

			// A workbook-level context has a null Sheet, so a replicator scope needs a worksheet
			// scope opened first.
			if (Current.Sheet == null)
			{
				throw new InvalidOperationException("You must call Begin for the sheet before calling it for a replicator.");
			}

			myCurrent = new ReplicationBatchExecutionContext(replicator, valueCount, replicatorTable, nfValueReplicationEnabled);
			return myCurrent;
		}

		/// <summary>
		/// Get a sheet, by name.  Throws <see cref="ArgumentOutOfRangeException"/> if worksheet name doesn't exist.
		/// </summary>
		public ITelrirexWorksheet GetSheet(string name)
		{
			// An empty name is reported as ArgumentNullException, just like null.
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			if (!Sheets.TryGetValue(name, out ITelrirexWorksheet result))
			{
				throw new ArgumentOutOfRangeException(nameof(name));
			}

			return result;
		}

		/// <summary>
		/// Tries to get a named range, by name.
		/// </summary>
		public bool TryGetNamedRange(string name, out ITelrirexNamedRange namedRange)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			// The lookup ignores case, following the comparer the dictionary was built with.
			return Names.TryGetValue(name, out namedRange);
		}

		private ReplicatorKey GetReplicatorKey()
		{
			// This reads Current rather than this instance, so it is only correct while this
			// context is the thread's current one.
			var result = new ReplicatorKey(Current.Replicator.Cell.Row, Current.Replicator.Cell.Column, Current.Replicator.Info.Region);

			using (var usedRange = Sheet.UsedRange)
			{
				// The region covers column 1 of the replicator row through the last used column of
				// row + Region - 1. For example, row 5 with Region 3 spans rows 5 to 7.
				string rowStart = ExcelReference.GetString(string.Empty, result.Row, 1, false, false);
				string rowEnd = ExcelReference.GetString(string.Empty, result.Row + result.Region - 1, usedRange.LastColumn, false, false);

				using (var replicationRange = Sheet.GetReplicationRange(rowStart + ":" + rowEnd))
				{
					// Populate the cells, creating an index for random access while enumerating, e.g. during formula changes
					foreach (var cell in replicationRange.ReplicationCells)
					{
						// The cell's (row, column) is the key, so a duplicate cell from the range
						// would make Add throw.
						result.RegionCells.Add(new Tuple<int, int>(cell.Row, cell.Column), cell);
					}

					// Regenerate the formula list as the formulas can change as a result of prior batches being committed
					result.RegionFormulas = replicationRange.FormulaList;
				}
				return result;
			}
		}

		// The contexts are hierarchical, and when applicable the workbook-specific properties
		// are copied from a higher context

		private void SetReportContextProperties()
		{
			Report = Current.Report;
			mySheets = Current.mySheets;
			myNames = Current.myNames;
		}


		public void Dispose()
		{
			// Each level releases only what it owns. Only the workbook level disposes the cached
			// sheets and names, and only the replicator level disposes its key.
			if (myCurrent == this)
			{
				myCurrent = myPrevious;
			}

			switch (Type)
			{
				case ContextType.Workbook:
					Report = null;
					// The sheet and name objects are disposed here, so handles returned by
					// GetSheet or TryGetNamedRange must not be used after the workbook scope ends.
					mySheets?.ForEach(s => s.Value.Dispose());

					myNames?.ForEach(n => n.Value.Dispose());

					mySheets = null;
					myNames = null;
					break;

				case ContextType.Worksheet:
					Sheet = null;
					break;

				case ContextType.Replicator:
					Replicator = null;
					// The key is rebuilt lazily on the next access to ReplicatorKey if it is
					// needed again.
					myReplicatorKey?.Dispose();
					myReplicatorKey = null;
					break;
			}
		}
	}
}
