/*
 * This is the remote-service form of the GL transaction drilldown. When no pre-filtered table was
 * given, it runs the drilldown query remotely and maps each remote column to a caption, using
 * custom GL captions when enabled. Columns that map to the same caption are merged, decimals are
 * normalized, rows are appended to Data, and the source is closed if it is open. When a
 * pre-filtered table was given, it copies that table as the base class does. Both paths then sort
 * and set RecordCount from Data's row count; unlike the base override, this one never sets the
 * no-records message itself.
 */
using System.Data;
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using System;

namespace Telrirex.Drilldown.ViewModels
{
	/// <summary>
	/// Contains the drilldown data and the drilldown meta data.
	/// </summary>
	internal class GpRdsGLTransactionGridDrilldownViewModel : GpGLTransactionGridDrilldownViewModel
	{		
		public GpRdsGLTransactionGridDrilldownViewModel(QueryInfo query, GpRemoteServiceDataSource dataSource, string companyName, AdoQueryStringInfo queryStringInfo, string title = null) : base(query, dataSource, companyName, queryStringInfo, title)
		{
		}

		public GpRdsGLTransactionGridDrilldownViewModel(QueryInfo query, GpRemoteServiceDataSource dataSource, string companyName, AdoQueryStringInfo queryStringInfo, DataTable recordData, string account, int year, int period, string title)
			: base(query, dataSource, companyName, queryStringInfo, recordData, account, year, period, title)
		{
		}

        protected override void FillDataFromDataSource()
        {
            if (RecordData == null)
            {
                DataTable remoteData = ((GpRemoteServiceDataSource)this.DataSource).ExecuteRemoteDrilldownQuery(this.Query, this.DrilldownInfo);
                lock (Data)
                {
                    // Indexed by remote column ordinal; each entry holds the Data column name that
                    // ordinal writes to.
                    var columnMap = new string[remoteData.Columns.Count];
                    foreach (DataColumn column in remoteData.Columns)
                    {
                        var columnName = this.UseCustomColumnNames() ? base.GetGLFieldCaption(column.ColumnName) : column.ColumnName;
                        columnMap[column.Ordinal] = columnName;
                        // When two remote columns map to one caption, the column is added once,
                        // with the first column's data type.
                        if (!this.Data.Columns.Contains(columnName))
                        {
                            this.Data.Columns.Add(columnName, column.DataType);
                        }
                    }

                    foreach (DataRow row in remoteData.Rows)
                    {
                        object[] values = row.ItemArray;
                        base.NormalizeDecimalValues(values);
                        row.ItemArray = values;
                        // Two remote columns that map to the same caption share one column.
                        var newRow = this.Data.NewRow();
                        for (int i = 0; i < values.Length; i++)
                        {
                            // The first value that is not DBNull wins. If ordinals 0 and 1 both
                            // map to X, values [3, 5] give X = 3, while [DBNull, 5] give X = 5.
                            if (newRow[columnMap[i]] == DBNull.Value)
                            {
                                newRow[columnMap[i]] = values[i];
                            }
                        }
                        this.Data.Rows.Add(newRow);
                    }
                }
                // Only this branch closes the source; the copy branch never touches it.
                if (DataSource.State == DataSourceState.Open)
                {
                    DataSource.Close();
                }
            }
            else
            {
                lock (Data)
                {
                    foreach (DataColumn column in this.RecordData.Columns)
                    {
                        this.Data.Columns.Add(column.ColumnName, column.DataType);
                    }

                    foreach (DataRow row in this.RecordData.Rows)
                    {
                        this.Data.Rows.Add(row.ItemArray);
                    }
                }
            }
            this.ApplyDefaultSort();
            this.RecordCount = Data.Rows.Count;
        }
	}
}
