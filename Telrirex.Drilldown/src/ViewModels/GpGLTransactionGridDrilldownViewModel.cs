/*
 * Builds a grid drilldown of GL transactions, either through the base ADO query path or from a
 * transaction table the caller has already fetched. With such a table, the second constructor
 * looks up the fiscal period's start and end dates in the GP schema. It then filters the table to
 * one account and that date range and keeps a copy of the matching rows. FillDataFromDataSource
 * copies that copy into Data, sets the no-records message when the count is zero, and otherwise
 * sorts by transaction date and then account. The grid layout is taken from the cached views by
 * name, or built from Data's columns.
 */
using System.Data;
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using GartaDex;
using System.ComponentModel;
using System.Linq;
using System;
using GartaDex.Resources;
using System.Globalization;

namespace Telrirex.Drilldown.ViewModels
{
    /// <summary>
    /// Contains the drilldown data and the drilldown meta data.
    /// </summary>
    internal class GpGLTransactionGridDrilldownViewModel : AdoGridDrilldownViewModel
    {
        /// <summary>
        /// Holds the filtered rows set by the second constructor. It stays null with the first
        /// constructor, which sends FillDataFromDataSource down the base query path.
        /// </summary>
        protected DataTable RecordData { get; set; }

        public GpGLTransactionGridDrilldownViewModel(QueryInfo query, AdoDataSource dataSource, string companyName, AdoQueryStringInfo queryStringInfo, string title = null) : base(query, dataSource, companyName, queryStringInfo, title ?? StringResources.TransactionsCaption)
        {
        }

        public GpGLTransactionGridDrilldownViewModel(QueryInfo query, AdoDataSource dataSource, string companyName, AdoQueryStringInfo queryStringInfo, DataTable recordData, string account, int year, int period, string title) : base(query, dataSource, companyName, queryStringInfo, title ?? StringResources.TransactionsCaption)
        {
            // RowFilter is set on the caller's table's own DefaultView, so that view keeps this
            // filter after construction.
            var dataView = recordData.DefaultView;
            // The prior state is saved so the finally block closes the source only if it was
            // closed on entry; a source that was already open is left open.
            var state = dataSource.State;
            try
            {
                dataSource.Open();
                dataSource.OpenCompany(companyName);
                // The cast requires the source's schema to be a GpDataSourceSchema, and the data
                // source must be open with the company selected for the schema read.
                var periodDefinition = GetPeriodDefinition((GpDataSourceSchema)dataSource.Schema, year, period);
                // Single quotes are doubled so the account stays one filter literal, e.g. 10'00
                // becomes '10''00'. A null account yields an empty literal ''.
                var accountFilter = @"[" + StringResources.AccountCaption + @"] = '" + account?.Replace("'", "''") + "'";
                // Invariant culture writes the #...# date literal the same way whatever the
                // current culture. Both bounds are inclusive.
                var dateFilterAfter = string.Format(CultureInfo.InvariantCulture, "[{0}] >= #{1}#", StringResources.TransactionDateCaption, periodDefinition.StartDate);
                var dateFilterBefore = string.Format(CultureInfo.InvariantCulture, "[{0}] <= #{1}#", StringResources.TransactionDateCaption, periodDefinition.EndDate);
                dataView.RowFilter = accountFilter + @" AND " + dateFilterAfter + @" AND " + dateFilterBefore;
            }
            finally
            {
                if (state == DataSourceState.Closed)
                {
                    dataSource.Close();
                }
            }
            // Both values come from the filtered view, so RecordData holds only the matching rows
            // and RecordCount equals their number.
            this.RecordCount = dataView.Count;
            this.RecordData = dataView.ToTable();
        }

        protected override void FillDataFromDataSource()
        {
            if (this.RecordData == null)
            {
                base.FillDataFromDataSource();
            }
            else
            {
                // Columns are added without an existence check, so Data must not already contain
                // columns with these names.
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

            // Display record count message if no records
            if (this.RecordCount == 0)
            {
                this.ShowNoRecordsMessage = true;
                this.NoRecordsMessage = StringResources.NoTransactionDetailsMessage;
            }
            // Sorting is skipped whenever the no-records message is on, whether it was set just
            // above or earlier.
            if(!ShowNoRecordsMessage)
            {
                ApplyDefaultSort();
            }
        }

        public override DrilldownTableView DrilldownView
        {
            get
            {
                // The view is built on first read and reused after that.
                if (myDrilldownView == null)
                {
                    // The name is a fixed prefix plus the summary caption rather than a table
                    // name, so every drilldown using this name shares one cached view.
                    var drilldownViewName = "GpGL" + StringResources.SummaryCaption;
                    if (ContainsTableView(drilldownViewName))
                    {
                        myDrilldownView = DrilldownDataSourceView.First(tableView => drilldownViewName.IsEquivalentTo(tableView.Name));
                    }
                    else
                    {
                        // If not then create it
                        myDrilldownView = new DrilldownTableView(drilldownViewName);
						// Only columns already in Data are listed, so this must be read after the
						// data is filled. Otherwise an empty view is built and kept.
						foreach (var column in this.Data.Columns)
						{
							var drilldownFieldView = new DrilldownFieldView(column.ToString());
							myDrilldownView.Add(drilldownFieldView);
						}

                    }
                }
                return myDrilldownView;
            }
        }

        protected void ApplyDefaultSort()
        {
            this.ApplySorting(
                new SortDescription(StringResources.TransactionDateCaption, ListSortDirection.Ascending),
                new SortDescription(StringResources.AccountCaption, ListSortDirection.Ascending)
                );
        }

        /// <summary>
        /// Searches years and then period ids linearly. Returns null when either the year or the
        /// period is not found.
        /// </summary>
        private GpPeriodDefinition GetPeriodDefinition(GpDataSourceSchema schema, int year, int period)
        {
            foreach (var yearDefinition in schema.FiscalYears)
            {
                if (yearDefinition.Year == year)
                {
                    foreach (var periodDefinition in yearDefinition.Periods)
                    {
                        if (periodDefinition.Id == period)
                        {
                            return periodDefinition;
                        }
                    }
                }
            }
            return null;
        }

        private string GetTransactionTabTitle(string account, GpGLPeriod period)
        {
            // Produces the transactions caption, the account, and then year/period, separated by
            // spaces.
            return string.Format("{0} {1} {2}/{3}", StringResources.TransactionsCaption, account, period.Year, period.Period);
        }
    }

}
