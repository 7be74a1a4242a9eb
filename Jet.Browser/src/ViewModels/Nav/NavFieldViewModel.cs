/*
 * Presents one NAV field in the browser: its number, type, class, calc formula, table relations
 * and lookup values, plus a help command. Relations and values are fetched on demand by opening
 * the data source by name, reading from it and closing it again, with busy notifications around
 * each fetch. Help requests are raised as events carrying the table and field numbers; the owning
 * table view model relays them upward. For a Business Central web service, the calc formula and
 * related tables indicators report false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalbeTia;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Framework;
using GartaDex;

namespace Telrirex.Browser.ViewModels.Nav
{
    class NavFieldViewModel : FieldViewModel
    {
        /// <summary>
        /// Tables with this number get extra filters when lookup values are loaded; see
        /// AddFiltersForNavDateTable.
        /// </summary>
        const int DateTableNumber = 2000000007;

        public event EventHandler<HelpRequestedEventArgs> HelpRequested;

        private NavHelpCommand myHelpCommand;
        public NavHelpCommand HelpCommand
        {
            get
            {
                // Created on first access and then reused, so bindings always see the same command
                // instance.
                return myHelpCommand ?? (myHelpCommand = new NavHelpCommand(Help));
            }
        }

        private IEnumerable<NavTableRelationshipViewModel> myTableRelations;

        public string Number
        {
            get
            {
                // Returned as text; AddFiltersForNavDateTable parses it back with Convert.ToInt32.
                return NavField.Number.ToString();
            }
        }

        private NavFieldInfo NavField { get; set; }

        private int TableNumber { get; set; }

        public string FieldType
        {
            get
            {
                return NavField.Type.ToString();
            }
        }

        public string Class
        {
            get { return NavField.Class.ToString(); }
        }

        public bool HasCalcFormula
        {
            // False for Business Central web services whatever the formula holds.
            get { return !IsBusinessCentralWebService && NavField.CalcFormula.Count > 0; }
        }

        public bool HasRelatedTables
        {
            get { return !IsBusinessCentralWebService && NavField.TableRelations.Count > 0; }
        }

        public string CalcFormula
        {
            get
            {
                return NavField.CalcFormula.Join(" ");
            }
        }

        public NavUsedFieldCollection UsedFields
        {
            get
            {
                return NavField.UsedFields;
            }
        }

        public IEnumerable<NavTableRelationshipViewModel> TableRelations
        {
            get
            {
                // Built once and cached. If opening the source throws, the exception propagates
                // and the cache stays null, so the next access tries again.
                if (myTableRelations == null)
                {
                    OnIsBusy(true);
                    INavDataSource dataSource = null;

                    try
                    {
                        dataSource = (INavDataSource)DataSourceManager.Instance.OpenDataSource(DataSourceName);
                        var tables = dataSource.NavSchema.Tables;
                        // One row for each field relation of every table relation: the table
                        // column is empty, the field column is this field's caption, and the
                        // related table and field fall back to their raw names when the schema
                        // lacks them.
                        var relations = NavField.TableRelations.SelectMany(tableRelation => tableRelation.FieldRelations, (tableRelation, @field) => new NavTableRelationshipViewModel(string.Empty, NavField.Caption, NavSchemaSetViewModel.GetTableCaption(tables, tableRelation.Name), NavSchemaSetViewModel.GetFieldCaption(tables, tableRelation.Name, @field.RelatedField)));
                        myTableRelations = new List<NavTableRelationshipViewModel>(relations);
                    }
                    finally
                    {
                        dataSource?.Close();
                        OnIsBusy(false);
                    }
                }

                return myTableRelations;
            }
        }

        private bool IsBusinessCentralWebService { get; set; }

        public NavFieldViewModel(string dataSourceName, string companyName, string tableName, string tableDropCaption, int tableNumber, NavFieldInfo field, bool isNumeric, bool isBusinessCentralWebService)
            : base(dataSourceName, companyName, tableName, tableDropCaption, field, isNumeric)
        {
            NavField = field;
            TableNumber = tableNumber;
            IsBusinessCentralWebService = isBusinessCentralWebService;
        }

        protected override System.Collections.ObjectModel.ObservableCollection<ValueViewModel> GetValues()
        {
            OnIsBusy(true);

            try
            {
                var jetDataSource = (INavDataSource)DataSourceManager.Instance.OpenDataSource(DataSourceName);
                try
                {
                    jetDataSource.OpenCompany(CompanyName);
                    // Looks up the distinct values of this field in its table for the company
                    // opened just above, within the configured value and scan limits.
                    var query = new QueryInfo(QueryTypes.Lookup, TableName, Name);
                    query.Limit = JetSettings.Instance.LookupValueLimit;
                    query.ScanLimit = JetSettings.Instance.LookupScanLimit;
                    query.ApplyDefaultSort = false;
                    query.SmartLookup = true;
                    // Stays an empty 0 by 0 array if the query throws BelroTiaException, so the
                    // loop adds nothing and an empty collection is returned.
                    var result = new object[0, 0];
                    AddFiltersForNavDateTable(query, jetDataSource);

                    try
                    {
                        result = jetDataSource.ExecuteQuery(query) as object[,];
                    }
                    catch (BelroTiaException)
                    {
                        jetDataSource.Close();
                    }

                    var retVal = new List<ValueViewModel>();

                    for (int i = 0; i < result.GetLength(0); i++)
                    {
                        // Only the first column of each row becomes a value.
                        retVal.Add(new ValueViewModel(result[i, 0], DataSourceName, CompanyName, TableName, Name, true));
                    }

                    // Dispose checks this flag before clearing Values.
                    ValuesLoaded = true;
                    return new System.Collections.ObjectModel.ObservableCollection<ValueViewModel>(retVal);
                }
                finally
                {
                    jetDataSource.Close();
                }
            }
            finally
            {
                OnIsBusy(false);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls do nothing; managed cleanup runs only when disposing is true.
            if (!Disposed)
            {
                if (disposing)
                {
                    // Dispose of managed objects here
                    if (ValuesLoaded)
                    {
                        Values.Clear();
                    }

                    // Detaches from the underlying field before its references are dropped.
                    Field.PropertyChanged -= Field_PropertyChanged;
                    Field = null;
                    NavField = null;
                }

                Disposed = true;
            }
        }

        protected virtual void OnHelpRequested(HelpRequestedEventArgs e)
        {
            // Copied to a local so that a handler removed between the check and the call cannot
            // cause a null invocation.
            var eventHandler = HelpRequested;

            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        private void AddFiltersForNavDateTable(QueryInfo query, INavDataSource dataSource)
        {
            // Only the table whose number equals DateTableNumber is affected; queries on other
            // tables are left unchanged.
            if (dataSource.Schema.Tables[TableName] is NavTableInfo navTable && navTable.Number == DateTableNumber)
            {
                // Every field number other than 1 and 5 adds the "Month" filter on field 1; for
                // example, a lookup on field 3 adds it and a lookup on field 5 does not.
                if (Convert.ToInt32(Number) != 1 && Convert.ToInt32(Number) != 5)
                {
                    query.StringFilters.Add("1", "Month");
                }

                // Field 2 is limited to a two-year window from one year before today to one year
                // after, formatted and combined by DateUtility.
                var start = DateUtility.DateToString(DateTime.Today.AddYears(-1), null);
                var end = DateUtility.DateToString(DateTime.Today.AddYears(1), null);
                var filter = DateUtility.BuildDateFilter(start, end);
                query.StringFilters.Add("2", filter);
            }
        }

        private void Help(object parameter)
        {
            // Includes the field number, so the receiver shows field-level help rather than table
            // help.
            var e = new HelpRequestedEventArgs(TableNumber, NavField.Number);
            OnHelpRequested(e);
        }
    }
}
