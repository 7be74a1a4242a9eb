/*
 * Provides a base view model that feeds a virtualizing Xceed data grid from a DataTable that a
 * derived class fills on a background thread. The first read of Data creates the table, starts
 * FillData on a new thread and blocks until a row arrives or loading ends. The grid's view then
 * raises query events. The handlers answer them by filtering, sorting and grouping the table's
 * rows in memory, and lock on the table while doing so. Item requests made before loading finishes
 * go to a BackgroundWorker, which waits until enough rows exist to serve the requested page.
 * LoadingComplete and Error drive what the grid gets: real counts and pages, a placeholder count,
 * or an error message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using System.Windows.Input;

using Xceed.Wpf.DataGrid;

using TalbeTia;
using TalbeTia.UI;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Drilldown.ViewModels
{
   /// <summary>
   /// Derived classes supply FillData and the abstract data source and company properties. They can
   /// override Drilldown, CanDrilldown, SelectedRowChanged and the calculated-field members to
   /// enable drilldown and calculated columns.
   /// </summary>
   internal abstract class GridDrilldownViewModelBase : ViewModelBase, IDisposable
   {
      #region Fields

      #region Private fields

      /// <summary>
      /// Created on first read of DataView and bound to Data, so reading it forces the data load to
      /// start.
      /// </summary>
      private DataGridVirtualizingCollectionView myDataView;
      private bool myLoadingData = false;
      /// <summary>
      /// Set once the FillData thread ends, whether it succeeded or threw. The item handlers and
      /// the waits in Data and Worker_DoWork test this flag.
      /// </summary>
      private bool myLoadingComplete = false;
      private int myRecordCount;
      private CalculateFieldCommand myCalculateFieldCommand;
      private DataRow mySelectedItem;
      private Command myDrilldownCommand;
      private Command myClearFiltersCommand;
      private Exception myError;
      private string myTitle;
      private DataTable myData;
      private bool myShowNoRecordsMessage;
      private string myNoRecordsMessage;

      #endregion Private fields

      #endregion Fields

      #region Properties

      #region Abstract properties

      public abstract string DataSourceName { get; }

      public abstract bool SupportsCompanies { get; }

      public abstract string CompanyName { get; }

      #endregion Abstract properties

      #region Public properties

      public virtual string Title
      {
         get
         {
            // Never returns null, so the DataTable created in Data always gets a name.
            return myTitle ?? string.Empty;
         }
         set
         {
            if (myTitle != value)
            {
               myTitle = value;
               OnPropertyChanged("Title");
            }
         }
      }

      protected virtual DataTable Data
      {
         get
         {
            // Lazy creation: the first reader creates an empty table named after Title. The table
            // must exist before FillDataAsync starts, so FillData can add rows to it.
            if (myData == null)
            {
               myData = new DataTable(Title);
               if (!QueryErrored)
               {
                  // The loop spins on the calling thread until FillData has added at least one row
                  // or has finished. An empty result therefore returns only after LoadingComplete
                  // turns true. When Error is already set, no load starts and the empty table is
                  // returned.
                  FillDataAsync();                  
                  while (Data.Rows.Count <= 0 && !LoadingComplete)
                     ;
               }
            }

            return myData;
         }
         private set
         {
            if (myData != value)
               myData = value;
         }
      }

      /// <summary>
      /// The default treats every field as calculated. Derived classes narrow this per field name.
      /// </summary>
      public virtual Predicate<string> IsFieldCalculated
      {
         get
         {
            return new Predicate<string>(delegate (string fieldName) { return true; });
         }
      }

      public virtual CalculateFieldCommand CalculateFieldCommand
      {
         get
         {
            if (myCalculateFieldCommand == null)
            {
               // The default command does nothing and can never execute.
               myCalculateFieldCommand = new CalculateFieldCommand(delegate (object executeParam) { }, delegate (object canExecuteParam) { return false; });
            }

            return myCalculateFieldCommand;
         }
      }

      public virtual bool IsDrilldownButtonVisible
      {
         get
         {
            return false;
         }
      }

      public bool ShowNoRecordsMessage
      {
         get
         {
            return myShowNoRecordsMessage;
         }
         protected set
         {
            if (myShowNoRecordsMessage != value)
            {
               myShowNoRecordsMessage = value;
               OnPropertyChanged("ShowNoRecordsMessage");
            }
         }
      }

      public string NoRecordsMessage
      {
         get
         {
            return myNoRecordsMessage;
         }
         protected set
         {
            if (myNoRecordsMessage != value)
            {
               myNoRecordsMessage = value;
               OnPropertyChanged("NoRecordsMessage");
            }
         }
      }

      public DataGridVirtualizingCollectionView DataView
      {
         get
         {
            if (myDataView == null)
            {
               // Passing Data here triggers the lazy load in the Data getter. AutoFilterMode.And
               // makes the grid combine filters on different columns. GetFilteredRows applies the
               // same AND rule.
               myDataView = new DataGridVirtualizingCollectionView(Data, true, 10, 1000)
               {
                  AutoFilterMode = AutoFilterMode.And,
               };

               // These four handlers do all the counting, paging, grouping and distinct-value work
               // for the grid, against Data.
               myDataView.QueryItemCount += DataGridVirtualizingCollectionViewSource_QueryItemCount;
               myDataView.QueryItems += DataGridVirtualizingCollectionViewSource_QueryItems;
               myDataView.QueryGroups += DataGridVirtualizingCollectionViewSource_QueryGroups;
               myDataView.QueryAutoFilterDistinctValues += DataGridVirtualizingCollectionViewSource_QueryAutoFilterDistinctValues;
            }

            return myDataView;
         }
         private set
         {
            myDataView = value;
         }
      }

      public bool LoadingData
      {
         get
         {
            return myLoadingData;
         }
         protected set
         {
            if (myLoadingData != value)
            {
               myLoadingData = value;
               OnPropertyChanged("LoadingData");
            }
         }
      }

      public bool LoadingComplete
      {
         get
         {
            return myLoadingComplete;
         }
         protected set
         {
            // Unlike the other setters, this one has no equality check. Every assignment raises
            // change notifications for IsFieldCalculated and DataView as well, so bindings re-read
            // the view after a load ends.
            myLoadingComplete = value;
            OnPropertyChanged("IsFieldCalculated");
            OnPropertyChanged("DataView");
            OnPropertyChanged("LoadingComplete");
         }
      }

      public int RecordCount
      {
         get
         {
            return myRecordCount;
         }
         protected set
         {
            if (myRecordCount != value)
            {
               myRecordCount = value;
               OnPropertyChanged("RecordCount");
            }
         }
      }

      /// <summary>
      /// Derived from Error. The Error setter raises the change notification for this property.
      /// </summary>
      public bool QueryErrored => (Error != null);

      public Command DrilldownCommand
      {
         get
         {
            if (myDrilldownCommand == null)
            {
               myDrilldownCommand = new Command(Drilldown, CanDrilldown);
            }

            return myDrilldownCommand;
         }
      }

      public DataRow SelectedRow
      {
         get
         {
            return mySelectedItem;
         }
         set
         {
            if (mySelectedItem != value)
            {
               mySelectedItem = value;
               SelectedRowChanged();
               OnPropertyChanged("DrilldownCommand");
            }
         }
      }

      public object SelectedItem
      {
         get
         {
            return SelectedRow;
         }
         set
         {
            // A value that is not a DataRow is stored as a null selection.
            if ((object)SelectedRow != value)
            {
               SelectedRow = value as DataRow;
            }
         }
      }

      public Command ClearFiltersCommand
      {
         get
         {
            // The command can execute only while the no-records message is hidden.
            return myClearFiltersCommand ?? (myClearFiltersCommand = new Command(ClearFilters, param => ShowNoRecordsMessage == false));
         }
      }

      public string ErrorMessage => Error?.Message;

      protected Exception Error
      {
         get
         {
            return myError;
         }
         set
         {
            if (myError != value)
            {
               myError = value;
               OnPropertyChanged("QueryErrored");
               OnPropertyChanged("ErrorMessage");
            }
         }
      }

      #endregion Public properties

      #region Private properties

      /// <summary>
      /// The worker which handles data requests from exising thread
      /// </summary>
      private BackgroundWorker QueryThread { get; set; }

      #endregion Private properties


      #endregion Properties
      #region Constructors

      #region Protected constructors

      protected GridDrilldownViewModelBase()
      {
      }

      #endregion Protected constructors

      #endregion Constructors

      #region Methods

      #region Public Methods

      /// <summary>
      /// Lets a caller end the loading state early. Waits that test LoadingComplete then stop, and
      /// the grid handlers serve whatever rows exist so far.
      /// </summary>
      public virtual void EndDrilldown()
      {
         if (LoadingData)
         {
            LoadingData = false;
            LoadingComplete = true;
         }
      }

      /// <summary>
      /// DataColumnCollection returns null for an unknown name, so an unknown column name throws
      /// here. The same holds for the other Is…Column checks.
      /// </summary>
      public bool IsDateColumn(string columnName)
      {
         return Data.Columns[columnName].DataType == typeof(DateTime);
      }

      /// <summary>
      /// Covers floating-point and decimal types only. IsIntegerColumn handles the integral types.
      /// </summary>
      public bool IsNumericColumn(string columnName)
      {
         DataColumn column = Data.Columns[columnName];
         return column.DataType == typeof(double) ||
                column.DataType == typeof(decimal) ||
                column.DataType == typeof(float);
      }

      public bool IsIntegerColumn(string columnName)
      {
         DataColumn column = Data.Columns[columnName];
         return column.DataType == typeof(Int16) ||
                column.DataType == typeof(UInt16) ||
                column.DataType == typeof(Int32) ||
                column.DataType == typeof(UInt32) ||
                column.DataType == typeof(Int64) ||
                column.DataType == typeof(UInt64);
      }

      public bool IsBooleanColumn(string columnName)
      {
         return Data.Columns[columnName].DataType == typeof(bool);
      }

      public object[,] GetExportData()
      {
         lock (Data)
         {
            // Row 0 holds the column captions and the data follows one row lower. For example, a
            // 3-row, 2-column table gives a 4-by-2 array.
            object[,] exportData = new object[Data.Rows.Count + 1, Data.Columns.Count];

            for (int i = 0; i < Data.Columns.Count; i++)
            {
               exportData[0, i] = Data.Columns[i].Caption;
            }

            for (int row = 0; row < Data.Rows.Count; row++)
            {
               for (int column = 0; column < Data.Columns.Count; column++)
               {
                  exportData[row + 1, column] = Data.Rows[row][column];
               }
            }

            return exportData;
         }
      }

      #endregion Public Methods

      #region Abstract Methods

      protected abstract void FillData();

      #endregion Abstract Methods

      #region Protected Methods

      /// <summary>
      /// Dividing a decimal by 1 written with 28 decimal places removes its trailing zeros without
      /// changing its value. For example, 2.500 becomes 2.5. Values of other types are left as they
      /// are.
      /// </summary>
      protected void NormalizeDecimalValues(object[] values)
      {
         if (values == null)
            return;

         for (int iValue = 0; iValue < values.Length; iValue++)
         {
            if (values[iValue] is decimal)
               values[iValue] = (decimal)values[iValue] / 1.0000000000000000000000000000M;
         }
      }

      protected virtual void SelectedRowChanged()
      {
      }

      protected virtual void Drilldown()
      {
      }

      protected virtual bool CanDrilldown(object parameter)
      {
         return false;
      }

      protected void ApplySorting(params SortDescription[] sortDescriptions)
      {
         if (Data.Columns.Count > 0)
         {
            lock (Data)
            {
               var sortedView = Data.AsDataView();
               // Builds a DataView sort expression such as "Name ASC, Amount DESC", with the terms
               // passed to Join using a comma separator.
               sortedView.Sort = sortDescriptions.Select(s => s.PropertyName + " " + (s.Direction == ListSortDirection.Ascending ? "ASC" : "DESC")).Join(", ");
               // Replaces the table with a sorted copy. The private setter raises no change
               // notification.
               Data = sortedView.ToTable();
            }
         }
      }

      private void FillDataAsync()
      {
         var asyncQuery = new Thread(() =>
         {
            // The new thread sets its UI culture from the settings before running FillData, so
            // values formatted on this thread follow that culture.
            ThreadUtility.SetThreadUICulture(JetSettings.Instance.GetUICulture());
            LoadingData = true;
            // The finally block clears LoadingData and sets LoadingComplete even if FillData
            // throws. The waits in Data and Worker_DoWork depend on that flag to stop.
            try
            {
               FillData();
            }
            finally
            {
               LoadingData = false;
               LoadingComplete = true;
            }
         });

         asyncQuery.Start();
      }

      private IEnumerable<DataRow> GetFilteredRows(DataGridVirtualizingCollectionView view)
      {
         IEnumerable<DataRow> result = new List<DataRow>();
         lock (Data)
         {
            var filteredRows = new List<IEnumerable<DataRow>>();
            // Each column with selected filter values gives one set of rows. A row joins the set
            // when its cell equals any of that column's values, so values within a column combine
            // by OR.
            view.AutoFilterValues.Keys.ToList().ForEach(columnName =>
            {
               if (view.AutoFilterValues[columnName].Count > 0)
               {
                  var filterRows = Data.AsEnumerable()
                     .SelectMany(row => view.AutoFilterValues[columnName].Cast<object>(), (row, filter) => new { row, filter })
                     .Where(e => ValuesEqual(e.row[columnName], e.filter, e.row.Table.Columns[columnName].DataType))
                     .Select(e => e.row);

                  filteredRows.Add(new List<DataRow>(filterRows));
               }
            });

            // The column sets are intersected, so filters on different columns combine by AND. If
            // no column has values, the empty list is returned.
            result = filteredRows.Count > 0 ? filteredRows.Aggregate((acc, rowSet) => acc.Intersect(rowSet)) : result;
         }
         return result;
      }

      private IEnumerable<DataRow> QueryItems(DataGridVirtualizingCollectionView view, IEnumerable<DataGridGroupInfo> groups)
      {
         // Filtering runs first, then sorting, then narrowing to the requested group path. The
         // counts, pages and group counts are all built from this same pipeline.
         IEnumerable<DataRow> rows = HasFilters(view) ? GetFilteredRows(view) : GetAllRows();

         if (view.SortDescriptions.Count > 0)
         {
            rows = GetSortedRows(view, rows);
         }

         if (groups.Any())
         {
            rows = GetGroupedRows(groups, rows);
         }

         return rows;
      }

      private IEnumerable<DataRow> GetAllRows()
      {
         var allRows = new List<DataRow>();
         lock (Data)
         {
            allRows.AddRange(Data.Rows.Cast<DataRow>());
         }

         return allRows;
      }

      private IEnumerable<DataRow> GetSortedRows(DataGridVirtualizingCollectionView view, IEnumerable<DataRow> rows)
      {
         if (view.SortDescriptions.Count > 0)
         {
            lock (Data)
            {
               var sort = view.SortDescriptions[0];
               // Only the first sort description is applied. GetFieldValue turns DBNull into null,
               // which the default comparer places first in ascending order.
               return (sort.Direction == ListSortDirection.Ascending) ? rows.OrderBy(row => GetFieldValue(row, sort.PropertyName)) : rows.OrderByDescending(row => GetFieldValue(row, sort.PropertyName));
            }
         }

         return rows;
      }

      private IEnumerable<DataRow> GetGroupedRows(IEnumerable<DataGridGroupInfo> groups, IEnumerable<DataRow> rows)
      {
         if (groups.Any())
         {
            IEnumerable<DataRow> result = new List<DataRow>();
            lock (Data)
            {
               var filteredRows = new List<IEnumerable<DataRow>>();
               groups.ToList().ForEach(groupDefinition =>
               {
                  // Each level of the group path keeps the rows whose cell equals that level's
                  // group value. Intersecting the sets yields the rows of the innermost group.
                  var filterRows = rows.Where(row => ValuesEqual(row[groupDefinition.PropertyName], groupDefinition.Value, row.Table.Columns[groupDefinition.PropertyName].DataType));
                  filteredRows.Add(new List<DataRow>(filterRows));
               });

               result = filteredRows.Count > 0 ? filteredRows.Aggregate((acc, rowSet) => acc.Intersect(rowSet)) : result;
            }
            return result;
         }

         return rows;
      }

      private bool ValuesEqual(object value1, object value2, Type columnType)
      {
         // Null and DBNull are treated as the same value. For example, null compared with
         // DBNull.Value is equal, while DBNull compared with 0 is not.
         if (value1 == null || value2 == null || value1 == DBNull.Value || value2 == DBNull.Value)
            return (value1 ?? DBNull.Value).Equals(value2 ?? DBNull.Value);
         // Both values are converted to the column type before comparing. For example, a filter
         // value of "5" matches the Int32 cell 5.
         return Convert.ChangeType(value1, columnType).Equals(Convert.ChangeType(value2, columnType));
      }

      private bool HasFilters(DataGridVirtualizingCollectionView view)
      {
         return view.AutoFilterValues.Values.Count(values => values.Count > 0) > 0;
      }

      private object GetFieldValue(DataRow row, string fieldName)
      {
         // Maps DBNull to null so sort keys can be compared by the default comparer.
         return row[fieldName] == DBNull.Value ? null : row[fieldName];
      }

      private void ClearFilters()
      {
         // Clears every column's filter values and every grouping, leaving the view showing all
         // rows.
         DataView.AutoFilterValues.Keys.ToList().ForEach(filterKey => { DataView.AutoFilterValues[filterKey].Clear(); });
         DataView.GroupDescriptions?.Clear();
      }

      #endregion Protected Methods

      #region Private Methods

      private void DataGridVirtualizingCollectionViewSource_QueryItemCount(object sender, QueryItemCountEventArgs e)
      {
         if (LoadingComplete && !QueryErrored)
         {
            e.Count = QueryItems(e.CollectionView, e.GroupPath).Count();
            // When nothing matches, every table column missing from the shown view is registered
            // as an item property, so the grid still shows its column headers.
            if (e.Count == 0)
            {
               foreach (DataColumn column in Data.Columns)
               {
                  if (DataView.ItemProperties.All(itemProperty => itemProperty.Name != column.ColumnName))
                  {
                     DataView.ItemProperties.Add(new DataGridItemProperty(column.ColumnName, column.DataType));
                  }
               }
            }
         }
         else
         {
            // While the load is running or has errored, the grid is given the LookupScanLimit
            // setting as a count, so it can request pages before the real total is known.
            e.Count = JetSettings.Instance.LookupScanLimit;
         }
      }

      /// <summary>
      /// Answers a page request in one of three ways: it reports the error, hands the request to a
      /// new background worker while loading, or serves the request at once when loading is
      /// complete.
      /// </summary>
      private void DataGridVirtualizingCollectionViewSource_QueryItems(object sender, QueryItemsEventArgs e)
      {
         if (QueryErrored)
         {
            var message = Error.GetErrorMessage(false);
            message = string.Format(StringResources.DrilldownQueryErroredMessage, message);
            e.AsyncQueryInfo.Error = message;
            JetLogger.Instance.Log(() => message);
            return;
         }

         if (LoadingComplete == false)
         {

            // While loading, a new worker is started only when none is busy. The request is then
            // served from the worker thread, which waits for the needed rows.
            if (QueryThread == null || QueryThread.IsBusy == false)
            {
               QueryThread = new BackgroundWorker();
               QueryThread.DoWork += Worker_DoWork;
               QueryThread.RunWorkerCompleted += Worker_RunWorkerCompleted;
               // This handler captures this request's arguments, so an exception thrown inside
               // Worker_DoWork is reported as this request's error.
               QueryThread.RunWorkerCompleted += (s, c) => ReportWorkerError(e, c.Error);

               QueryThread.RunWorkerAsync(e);
               return;
            }
         }

         // Serves the page on the calling thread. The wait loop in Worker_DoWork exits at once
         // because loading is complete.
         if (LoadingComplete)
            Worker_DoWork(this, new DoWorkEventArgs(e));
      }

      private void DataGridVirtualizingCollectionViewSource_QueryGroups(object sender, QueryGroupsEventArgs e)
      {
         // Counts the rows for each distinct value of the child grouping column within the current
         // filter and group path.
         var childGroupNameCountPairs = QueryItems(e.CollectionView, e.GroupPath)
                .GroupBy(row => row[e.ChildGroupPropertyName])
                .Select(g => new GroupNameCountPair(g.Key, g.Count()));

         e.ChildGroupNameCountPairs.AddRange(childGroupNameCountPairs);
      }

      private void DataGridVirtualizingCollectionViewSource_QueryAutoFilterDistinctValues(object sender, QueryAutoFilterDistinctValuesEventArgs e)
      {
         // Offers every distinct cell value of the column as a filter choice, DBNull included.
         var allDistinctValues = Data.AsEnumerable().Select(row => row[e.ItemProperty.Name]);
         lock (Data)
         {
            e.DistinctValues.AddRange(allDistinctValues.Distinct());
         }
      }

      private void Worker_DoWork(object sender, DoWorkEventArgs e)
      {
         var args = (QueryItemsEventArgs)e.Argument;

         // Spins until the table holds more rows than StartIndex plus RequestedItemCount, or until
         // loading ends. For example, a request for 10 rows from index 20 waits for 31 rows.
         while (args.AsyncQueryInfo.StartIndex + args.AsyncQueryInfo.RequestedItemCount >= Data.Rows.Count && !LoadingComplete)
            ;
         var allRows = QueryItems(args.CollectionView, args.GroupPath);

         lock (Data)
         {
            var rows = new List<DataRow>(allRows);
            if (rows.Count > 0)
            {
               // Clamps the page to the available rows. With 25 rows, a request for 10 rows from
               // index 20 returns rows 20 to 24. From index 40 it returns only the last row, since
               // start is clamped to 24 and end to 25.
               int start = Math.Min(args.AsyncQueryInfo.StartIndex, rows.Count - 1);
               int end = Math.Min(start + args.AsyncQueryInfo.RequestedItemCount, rows.Count);
               args.AsyncQueryInfo.EndQuery(rows.GetRange(start, end - start).ToArray());
            }
            else
               args.AsyncQueryInfo.EndQuery(new object[0]);
         }
      }

      private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         // Disposing and clearing the worker lets the next page request during loading start a new
         // one.
         QueryThread.Dispose();
         QueryThread = null;
      }

      /// <summary>
      /// Success is ignored. An exception is formatted with the drilldown error resource, set on
      /// the request and logged.
      /// </summary>
      private void ReportWorkerError(QueryItemsEventArgs args, Exception error)
      {
         if (error == null)
            return;

         var message = string.Format(StringResources.DrilldownQueryErroredMessage, error.GetErrorMessage(false));
         args.AsyncQueryInfo.Error = message;
         JetLogger.Instance.Log(() => message);
      }

      #endregion Private Methods

      #endregion Methods

      #region IDisposable Members

      /// <summary>
      /// The base class holds nothing to release. Derived classes override this as needed.
      /// </summary>
      public virtual void Dispose()
      {
      }

      #endregion
   }
}
