/*
 * Grid drilldown over a Nav data source that fills a DataTable from a streamed query and lets the
 * user compute FlowField columns on demand. The initial fill creates the columns from the first
 * batch, named by caption, and records which FlowFields were left uncalculated. Calculating one of
 * them runs a second query on a background thread, limited to the primary key fields plus that
 * FlowField, and writes each returned value into the row found by key. Both paths lock Data while
 * writing rows, and LoadingData/LoadingComplete tell the UI when a load is running.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telrirex.Data;
using Telrirex.Data.Nav;
using GartaDex;
using Telrirex.Data.Shared;
using System.Threading;

using Telrirex.Excel.Shared;

using Xceed.Wpf.DataGrid;

namespace Telrirex.Drilldown.ViewModels
{
    internal class NavGridDrilldownViewModel : JetDataSourceGridDrilldownViewModelBase, ISavableDrilldownView
    {
        public NavGridDrilldownViewModel(QueryInfo query, INavDataSource dataSource, string companyName)
            : base(query, dataSource, companyName)
        {}

        /// <summary>
        /// Captions of the FlowField columns that the initial query did not calculate; it stays
        /// empty when the source always calculates FlowFields.
        /// </summary>
        private HashSet<string> FlowFields => myFlowFields ?? (myFlowFields = new HashSet<string>());
        private HashSet<string> myFlowFields;

        /// <summary>
        /// Captions of FlowFields whose on-demand load has finished, whether it succeeded or not.
        /// </summary>
        private HashSet<string> LoadedFlowFields => myLoadedFlowFields ?? (myLoadedFlowFields = new HashSet<string>());
        private HashSet<string> myLoadedFlowFields;

        public override void EndDrilldown()
        {
            // Cancels any query still streaming rows before the base class ends the drilldown.
            if (LoadingData)
            {
                DataSource.CancelQuery();
            }

            base.EndDrilldown();
        }

        public override Predicate<string> IsFieldCalculated
        {
            get { return FieldIsCalculated; }
        }

        public override CalculateFieldCommand CalculateFieldCommand => myCalculateFieldCommand
            ?? (myCalculateFieldCommand = new CalculateFieldCommand(CalculateFieldValue, CanCalculateField));
        private CalculateFieldCommand myCalculateFieldCommand;

        protected override void FillDataFromDataSource()
        {
            // The callback is set on a clone rather than on Query, which UpdateData also clones
            // for its own callback.
            var query = Query.Clone() as QueryInfo;
            query.NotifyDelegate = AddRecords;

            try
            {
                DataSource.ExecuteQuery(query);
                FillCompleted(true);
            }
            catch (Exception e)
            {
                FillCompleted(false, e);
            }
        }

        /// <summary>
        /// Callback for each batch of the initial query. The first batch defines the columns, and
        /// later batches must bring the same field count, as must every record. Empty values in
        /// DateTime columns become DBNull before the row is added.
        /// </summary>
        private void AddRecords(FieldCollection fields, object[][] records)
        {
            lock (Data)
            {
                if (Data.Columns.Count == 0)
                {
                    AddDataColumns(fields);
                }
                else if (fields.Count != Data.Columns.Count)
                {
                    throw new ArgumentException("The number of fields provided is inconsistent with a previous call to Notify.");
                }

                foreach (var record in records)
                {
                    if (record.Length != fields.Count)
                    {
                        throw new ArgumentException("The number of fields in the record does not match the number of fields provided.");
                    }

                    foreach (DataColumn column in Data.Columns)
                    {
                        if (IsEmptyDateValue(column.DataType, record[column.Ordinal]))
                        {
                            record[column.Ordinal] = DBNull.Value;
                        }
                    }

                    NormalizeDecimalValues(record);

                    Data.Rows.Add(record);
                }
            }
        }

        private void AddDataColumns(FieldCollection columns)
        {
            NavDataSourceSchema schema = ((INavDataSource)DataSource).NavSchema;
            foreach (string column in columns)
            {
                // Columns are named by the field's caption, so FlowFields and the DataTable are
                // keyed by captions.
                NavFieldInfo field = (NavFieldInfo)schema.Tables[Query.Table].Fields[column];
                Data.Columns.Add(field.Caption, schema.GetFieldFrameworkType(field.Type));

                if (!((INavDataSource)DataSource).Info.FlowFieldsAlwaysCalculated && field.Class == NavFieldClass.FlowField)
                {
                    FlowFields.Add(field.Caption);
                }
            }
        }

        private void FillCompleted(bool success, Exception ex = null)
        {
            LoadingData = false;
            LoadingComplete = true;
            if (success)
            {
                RecordCount = Data.Rows.Count;
            }
            else
            {
                Data.Clear();
                Error = ex;
            }
        }

        /// <summary>
        /// Runs on the worker thread. The field is marked as loaded even after a failure, so
        /// FieldIsCalculated turns true and CanCalculateField will not offer it again.
        /// </summary>
        private void FillFieldCompleted(bool success, string field, Exception ex = null)
        {
            LoadingData = false;
            LoadingComplete = true;
            // A failed column is only logged: setting Error would make the grid answer every page
            // with the error, hiding the rows already loaded.
            if (!success)
            {
                JetLogger.Instance.Log(ex);
            }
            LoadedFlowFields.Add(field);
            OnPropertyChanged("IsFieldCalculated");
            OnPropertyChanged("DataView");
            // The refresh is marshalled to the view's dispatcher because this method runs on the
            // thread started by UpdateDataAsync.
            DataView.Dispatcher.Invoke((Action)DataView.Refresh);
        }

        private bool FieldIsCalculated(string fieldName)
        {
            // True for every non-FlowField column and for FlowFields already loaded. For example,
            // an unloaded FlowField "Balance" gives false until its load finishes.
            return !FlowFields.Contains(fieldName) || LoadedFlowFields.Contains(fieldName);
        }

        /// <summary>
        /// Only FlowFields of the query's table are loaded. The query fields are the primary key
        /// captions in key order, with the FlowField last, and UpdateRecords depends on this order.
        /// Data.PrimaryKey is set to the same columns so that rows can be found by key.
        /// </summary>
        private void CalculateFieldValue(object fieldColumn)
        {
            if (fieldColumn is ColumnBase)
            {
                ColumnBase column = fieldColumn as ColumnBase;
                NavTableInfo schemaTable;
                NavFieldInfo tableField;

                if (((INavDataSource)DataSource).NavSchema.Tables.TryGetSchemaObject(Query.Table, out schemaTable) &&
                    schemaTable.NavFields.TryGetSchemaObject(column.FieldName, out tableField) &&
                    tableField.Class == NavFieldClass.FlowField)
                {
                    var primaryKeyColumns = new List<DataColumn>();
                    FieldCollection queryFields = new FieldCollection();
                    foreach (string field in schemaTable.PrimaryKey.Fields.Select(keyField => keyField.Caption))
                    {
                        primaryKeyColumns.Add(Data.Columns[field]);
                        queryFields.Add(field);
                    }

                    queryFields.Add(column.FieldName);
                    Data.PrimaryKey = primaryKeyColumns.ToArray();

                    //communicates to UI to display the IsBusyIndicator
                    LoadingComplete = false;
                    // UpdateDataAsync returns at once, so the refresh below runs before the values
                    // arrive; FillFieldCompleted refreshes again when the load is done.
                    LoadingData = true;
                    UpdateDataAsync(queryFields);

                    DataView.Refresh();
                }
            }
        }

        private void UpdateDataAsync(FieldCollection queryFields)
        {
            Thread thread = new Thread(UpdateData);
            thread.Start(queryFields);
        }

        private void UpdateData(object queryFields)
        {
            QueryInfo query = Query.Clone() as QueryInfo;
            query.Fields.Clear();
            query.Fields.AddRange(queryFields as FieldCollection);
            query.CalculateFlowFields = true;
            query.NotifyDelegate = UpdateRecords;
            // The FlowField is the last query field, as built in CalculateFieldValue.
            var flowFieldName = (queryFields as FieldCollection)[(queryFields as FieldCollection).Count - 1];

            try
            {
                ((INavDataSource)DataSource).Open();
                ((INavDataSource)DataSource).OpenCompany(CompanyName);
                DataSource.ExecuteQuery(query);
                FillFieldCompleted(true, flowFieldName);
            }
            catch (Exception e)
            {
                FillFieldCompleted(false, flowFieldName, e);
            }
            finally
            {
                if (((INavDataSource)DataSource).State == DataSourceState.Open)
                {
                    DataSource.Close();
                }
            }
        }

        /// <summary>
        /// Callback for the FlowField query. With a one-field key such as No. plus Balance,
        /// fields.Count is 2: record[0] is the key passed to Rows.Find, and record[1] is written
        /// into the row's Balance column. Records whose key matches no row are skipped.
        /// </summary>
        private void UpdateRecords(FieldCollection fields, object[][] records)
        {
            lock (Data)
            {
                var nonFlowFieldCount = fields.Count - 1;

                for (int i = 0; i < records.Length; i++)
                {
                    if (records[i].Length != fields.Count)
                    {
                        throw new ArgumentException("The number of fields in the record does not match the number of columns provided.");
                    }

                    //in the records we receive only the flowfield and primary key fields' values are updated, not all the table fields values
                    var primaryKeyValues = new object[nonFlowFieldCount];
                    for (int j = 0; j < nonFlowFieldCount; j++)
                    {
                        primaryKeyValues[j] = records[i][j];
                    }

                    var row = Data.Rows.Find(primaryKeyValues);

                    if (row != null)
                    {
                        var lastFieldIndex = nonFlowFieldCount;
                        var lastFieldName = fields[lastFieldIndex];
                        if (IsEmptyDateValue(Data.Columns[lastFieldName].DataType, records[i][lastFieldIndex]))
                        {
                            records[i][lastFieldIndex] = DBNull.Value;
                        }
                        row[lastFieldName] = records[i][lastFieldIndex];
                    }
                }
            }
        }

        /// <summary>
        /// True only for DateTime columns whose value converts to an empty string, such as "", null
        /// or DBNull.
        /// </summary>
        private bool IsEmptyDateValue(Type dataType, object value)
        {
            return dataType == typeof(DateTime) && string.IsNullOrEmpty(Convert.ToString(value));
        }

        /// <summary>
        /// Allows a calculation only for a grid column whose FlowField is not yet loaded, and only
        /// while no other load is running.
        /// </summary>
        private bool CanCalculateField(object column)
        {
            var columnBase = column as ColumnBase;
            return columnBase != null && !FieldIsCalculated(columnBase.FieldName) && LoadingComplete;
        }
    }
}
