/*
 * Fills a generic remote drilldown using a fresh data source created from the current source's
 * info. It opens that source and the company, runs the remote query, and copies the result into
 * Data. Remote columns are mapped to captions, and columns sharing a caption are merged. Any
 * exception is stored in Error instead of propagating, and Data's rows are cleared. RecordCount is
 * then taken from Data's rows, so it is zero after a failure that leaves no rows.
 */
using System;
using System.Data;
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;

namespace Telrirex.Drilldown.ViewModels
{
    /// <summary>
    /// Contains the drilldown data and the drilldown meta data.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class UniversalRemoteGridDrilldownViewModel : AdoGridDrilldownViewModel
    {
        public UniversalRemoteGridDrilldownViewModel(QueryInfo query, AdoDataSource dataSource, string companyName, AdoQueryStringInfo queryStringInfo, string title = null) : base(query, dataSource, companyName, queryStringInfo, title)
        {
        }

        protected override void FillDataFromDataSource()
        {
            try
            {
                // Create a new data source of the same type for the remote drill down request.
                using (var rds = JetDataSourceFactory.CreateDataSource(DataSource.Info, false, null) as IUniversalRemoteServiceDataSourceDrilldown)
                {
                    // If the created source does not implement the remote drilldown interface, the
                    // as cast yields null and this call throws, which lands in the catch. The
                    // using block disposes the source on success or failure.
                    rds.Open();
                    rds.OpenCompany(CompanyName);
                    var remoteData = rds.ExecuteRemoteDrilldownQuery(this.Query, this.DrilldownInfo);
                    lock (this.Data)
                    {
                        var columnMap = new string[remoteData.Columns.Count];
                        foreach (DataColumn column in remoteData.Columns)
                        {
                            var columnName = UseCustomColumnNames() ? base.GetGLFieldCaption(column.ColumnName) : column.ColumnName;
                            columnMap[column.Ordinal] = columnName;
                            if (!this.Data.Columns.Contains(columnName))
                            {
                                this.Data.Columns.Add(columnName, column.DataType);
                            }
                        }

                        foreach (DataRow row in remoteData.Rows)
                        {
                            var values = row.ItemArray;
                            base.NormalizeDecimalValues(values);
                            row.ItemArray = values;
                            var newRow = this.Data.NewRow();
                            for (int i = 0; i < values.Length; i++)
                            {
                                // Earlier ordinals take precedence unless their value is DBNull.
                                // For example, [DBNull, 7] mapped to one caption stores 7.
                                if (newRow[columnMap[i]] == DBNull.Value)
                                {
                                    newRow[columnMap[i]] = values[i];
                                }
                            }
                            this.Data.Rows.Add(newRow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                lock (this.Data)
                {
                    // Clear removes the rows added before the failure; the added columns remain.
                    this.Data.Clear();
                }
                this.Error = ex;
            }
            // Initialize Record Count based on the results.
            this.RecordCount = this.Data.Rows.Count;
        }
    }
}
