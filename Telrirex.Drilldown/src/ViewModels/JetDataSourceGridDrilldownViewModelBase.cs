using System.Linq;
using Telrirex.Data;
using Telrirex.Data.Shared;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Drilldown.ViewModels
{
    /// <summary>
    /// Base Drilldown ViewModel class for any drilldowns directly against a Jet DataSource
    /// </summary>
    internal abstract class JetDataSourceGridDrilldownViewModelBase : GridDrilldownViewModelBase
    {
        #region Fields

        protected TableInfo myTableInfo;
        protected DrilldownTableView myDrilldownView;
        private string myTitle;

        #endregion

        #region Properties

        /// <summary>
        /// The type of table being queried
        /// </summary>
        protected virtual TableInfo QueryTable
        {
            get
            {
                // The lookup result is cached in myTableInfo; when the table is not in the schema
                // this stays null and the lookup is retried on every access.
                if (myTableInfo == null)
                {
                    this.DataSource.Schema.Tables.TryGetSchemaObject(this.Query.Table, out myTableInfo);
                }
                return myTableInfo;
            }
        }

        /// <summary>
        /// The drilldown settings that are used to control how the Drilldown view is shown
        /// </summary>
        public virtual DrilldownTableView DrilldownView
        {
            get
            {
                // Built once per instance: a view already stored for this data source is reused so
                // saved column layout survives, otherwise one field view per schema field is
                // created in schema order.
                if (myDrilldownView == null)
                {
                    // Try to find a cached view for the table
                    var drilldownViewName = QueryTable.Name;
                    if (ContainsTableView(drilldownViewName))
                    {
                        // Names are matched with IsEquivalentTo, the same comparison
                        // ContainsTableView uses, so First finds the entry that the check just
                        // confirmed.
                        myDrilldownView = DrilldownDataSourceView.First(tableView => drilldownViewName.IsEquivalentTo(tableView.Name));
                    }
                    else
                    {
                        // If not then create it
                        myDrilldownView = new DrilldownTableView(drilldownViewName);
                        foreach (var fieldInfo in QueryTable.Fields)
                        {
                            var drilldownFieldView = new DrilldownFieldView(fieldInfo.Name);
                            myDrilldownView.Add(drilldownFieldView);
                        }
                    }
                }
                return myDrilldownView;
            }
        }

        #endregion

        #region Constructors

        protected JetDataSourceGridDrilldownViewModelBase(QueryInfo query, IJetDataSource dataSource, string companyName)
        {
            DataSource = dataSource;
            CompanyNamePrivate = companyName;
            Query = query;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Drilldown's Title
        /// </summary>
        public override string Title
        {
            get
            {
                // Null means not yet computed; an explicitly set title, including an empty one, is
                // kept and not replaced by the table name.
                if (myTitle == null)
                {
                    myTitle = QueryTable?.ToString();
                }
                return myTitle;
            }
            set
            {
                if (myTitle != value)
                {
                    myTitle = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }
        /// <summary>
        /// The query that produce the the current gird data
        /// </summary>
        public QueryInfo Query { get; private set; }

        /// <summary>
        /// The DataSource that is being grill down on. 
        /// </summary>
        public IJetDataSource DataSource { get; private set; }

        /// <summary>
        /// The name of the selected Company
        /// </summary>
        private string CompanyNamePrivate { get; set; }

        public override string CompanyName
        {
            get
            {
                // Data sources without companies always report an empty name; otherwise a null or
                // empty name passed to the constructor falls back to the source's default company.
                if (DataSource.Info.SupportsCompanies)
                {
                    if (string.IsNullOrEmpty(CompanyNamePrivate))
                    {
                        return DataSource.Info.DefaultCompany.Value;
                    }
                    return CompanyNamePrivate;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The name of the Data Source
        /// </summary>
        public override string DataSourceName
        {
            get
            {
                return DataSource.Info.Name;
            }
        }

        /// <summary>
        /// Whether the Data Source supports Companies or not.
        /// </summary>
        public override bool SupportsCompanies
        {
            get
            {
                return DataSource.Info.SupportsCompanies;
            }
        }

        #endregion

        #region Methods
        public override void EndDrilldown()
        {
            base.EndDrilldown();
            // Closing is skipped on a disposed source, and on one that is not open, so ending the
            // drilldown after Dispose does not touch it.
            if (!this.DataSource.Disposed && this.DataSource.State == DataSourceState.Open)
            {
                this.DataSource.Close();
            }
        }

        /// <summary>
        /// Fills the Drilldown data
        /// </summary>
        protected override void FillData()
        {
            // The source is opened only when closed, and a company is selected before any query
            // runs so the fill reads that company's data.
            if (this.DataSource.State == DataSourceState.Closed)
            {
                this.DataSource.Open();
            }
            if (this.SupportsCompanies)
            {
                this.DataSource.OpenCompany(this.CompanyName);
            }
            try
            {
                this.FillDataFromDataSource();

                // The generic message is set only when no other no-records message is already
                // showing, so a more specific message set during the fill is not overwritten.
                if (this.RecordCount == 0 && !this.ShowNoRecordsMessage)
                {
                    this.ShowNoRecordsMessage = true;
                    this.NoRecordsMessage = StringResources.NoRecordsMessage;
                }
            }
            finally
            {
                // Closing in finally releases the connection even when the fill throws.
                if (this.DataSource.State == DataSourceState.Open)
                {
                    this.DataSource.Close();
                }
            }
        }

        protected abstract void FillDataFromDataSource();

        public virtual bool UseCustomColumnNames()
        {
            return false;
        }

        /// <summary>
        /// Returns the data column name for the given drilldown field name
        /// </summary>
        public virtual string GetColumnName(string fieldName)
        {
            FieldInfo fieldInfo;
            if (!QueryTable.Fields.TryGetSchemaObject(fieldName, out fieldInfo))
            {
                return fieldName;
            }
            return fieldInfo.Name;
        }

        /// <summary>
        /// Saves the current drilldown view for the given query's table
        /// </summary>
        public void SaveDrilldownTableView()
        {
            // A view is not saved after a failed query or when it has no columns, so an empty
            // layout never replaces a stored one.
            if (!this.QueryErrored && this.DrilldownView.Count > 0)
            {
                // Any stored view with an equivalent name is removed first, so each table keeps a
                // single entry.
                if (ContainsTableView(DrilldownView.Name))
                {
                    var tableView = DrilldownDataSourceView.First(view => DrilldownView.Name.IsEquivalentTo(view.Name));
                    DrilldownDataSourceView.Remove(tableView);
                }
                DrilldownDataSourceView.Add(this.DrilldownView);
            }
        }

        /// <summary>
        /// Returns the work field definition's caption, if available. Used for the column header/
        /// </summary>
        public string GetColumnTitle(string fieldName)
        {
            FieldInfo fieldInfo;

            // If we are using a custom column names as the headers, don't look up work field definition
            if (UseCustomColumnNames() || !QueryTable.Fields.TryGetSchemaObject(fieldName, out fieldInfo))
            {
                return fieldName;
            }
            return fieldInfo.DisplayName;
        }

        /// <summary>
        /// Whether or not a drilldown view already exists for the given query's table
        /// </summary>
        protected bool ContainsTableView(string tableName)
        {
            return DrilldownDataSourceView.Any(tableView => tableName.IsEquivalentTo(tableView.Name));
        }

        /// <summary>
        /// Returns the drilldown view for the given data source
        /// </summary>
        protected DrilldownDataSourceView DrilldownDataSourceView
        {
            get
            {
                // The view collection is looked up per data source on every access, so all
                // drilldowns on the same source share the stored views.
                return DrilldownViewManager.Instance.GetDrilldownView(DataSource.Info);
            }
        }

        /// <summary>
        /// At the minimum we close the data source connection
        /// </summary>
        public override void Dispose()
        {
            // Dispose only disposes the data source; EndDrilldown is not called here.
            this.DataSource?.Dispose();
        }
        #endregion
    }
}
