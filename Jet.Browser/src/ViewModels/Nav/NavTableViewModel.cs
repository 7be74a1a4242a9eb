/*
 * Presents one NAV table in the browser with its number, keys, relations and fields, plus a help
 * command. Fields and relations are built on demand by opening the data source by name and closing
 * it afterwards, with busy notifications around the work; keys come straight from the table info
 * and are cached. Each field's help requests are relayed through this table's HelpRequested event,
 * so the schema set that subscribes to the table receives both table and field help. Dispose
 * detaches the field subscriptions and drops its references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared.Nav;
using Telrirex.Framework;
using GartaDex;

namespace Telrirex.Browser.ViewModels.Nav
{
    class NavTableViewModel : TableViewModel
    {
        public event EventHandler<HelpRequestedEventArgs> HelpRequested;
        private List<NavKeyViewModel> myKeys;
        private NavHelpCommand myHelpCommand;
        private IEnumerable<NavTableRelationshipViewModel> myTableRelations;

        public string Number
        {
            get
            {
                return NavTable.Number.ToString();
            }
        }

        public IEnumerable<NavTableRelationshipViewModel> TableRelations
        {
            get
            {
                // Built once and cached. An exception while opening the source propagates and
                // leaves the cache null, so the next access retries.
                if (myTableRelations == null)
                {
                    OnIsBusy(true);
                    INavDataSource dataSource = null;

                    try
                    {
                        dataSource = (INavDataSource)DataSourceManager.Instance.OpenDataSource(DataSourceName);
                        var tables = dataSource.NavSchema.Tables;
                        // One row for each field relation of every table relationship: this
                        // table's caption, the local field's caption, and the related table and
                        // field captions, each falling back to its raw name when the schema lacks
                        // it.
                        var relations = NavTable.Relations.SelectMany(tableRelationship => tableRelationship.FieldRelations, (tableRelationship, relatedField) => new NavTableRelationshipViewModel(Table.Caption, NavSchemaSetViewModel.GetFieldCaption(tables, Name, relatedField.Field), NavSchemaSetViewModel.GetTableCaption(tables, tableRelationship.Name), NavSchemaSetViewModel.GetFieldCaption(tables, tableRelationship.Name, relatedField.RelatedField)));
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

        public IEnumerable<NavKeyViewModel> Keys
        {
            get
            {
                // Built once from the table info; no data source is opened for keys.
                if (myKeys == null)
                {
                    var keys = NavTable.Keys.Select(key => new NavKeyViewModel(key));
                    myKeys = new List<NavKeyViewModel>(keys);
                }

                return myKeys;
            }
        }

        public bool HasRelatedTables
        {
            // False for system tables and for Business Central web services, whatever relations
            // exist.
            get { return !IsBusinessCentralWebService && !NavTable.IsSystem && NavTable.Relations.Count > 0; }
        }

        public NavHelpCommand HelpCommand
        {
            get
            {
                // Created on first access and then reused.
                return myHelpCommand ?? (myHelpCommand = new NavHelpCommand(Help));
            }
        }

        private NavTableInfo NavTable { get; set; }

        private Func<string, string> GetTableCaptionFunction { get; set; }

        private Func<string, string, string> GetFieldCaptionFunction { get; set; }

        private bool IsBusinessCentralWebService { get; set; }

        public NavTableViewModel(NavTableInfo table, string dataSourceName, string companyName, bool isBusinessCentralWebService)
            : base(table, dataSourceName, companyName)
        {
            NavTable = table;
            IsBusinessCentralWebService = isBusinessCentralWebService;
        }

        protected virtual void OnHelpRequested(HelpRequestedEventArgs e)
        {
            var eventHandler = HelpRequested;

            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        protected override List<FieldViewModel> GetFields()
        {
            OnIsBusy(true);
            INavDataSource dataSource = null;

            try
            {
                dataSource = (INavDataSource)DataSourceManager.Instance.OpenDataSource(DataSourceName);
                // Fields are sorted by display name. Each one gets this table's name, the table's
                // string form as drop caption, the table number for help requests, and a numeric
                // flag from the schema.
                var newFields = NavTable.Fields.Cast<NavFieldInfo>().OrderBy(field => field.DisplayName).Select(field => new NavFieldViewModel(DataSourceName, CompanyName, Name, NavTable.ToString(), NavTable.Number, field, dataSource.Schema.FieldIsNumeric(field), IsBusinessCentralWebService)).ToList<FieldViewModel>();
                newFields.ForEach(field =>
                {
                    field.PropertyChanged += Field_PropertyChanged;
                    ((NavFieldViewModel)field).HelpRequested += RequestHelp;
                    // Busy changes from each field are passed to the base class handler.
                    field.IsBusy += (object sender, BusyEventArgs e) => { base.Field_IsBusy(sender, e); };
                });

                return newFields;
            }
            finally
            {
                // There is no catch: an exception propagates after the source is closed and busy
                // is cleared.
                dataSource?.Close();
                OnIsBusy(false);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    // Field subscriptions exist only if the fields were loaded.
                    if (FieldsLoaded)
                    {
                        // Dispose of managed objects here
                        Fields.ForEach(field =>
                        {
                            field.IsBusy -= Field_IsBusy;
                            field.PropertyChanged -= Field_PropertyChanged;
                            ((NavFieldViewModel)field).HelpRequested -= RequestHelp;
                            field.Dispose();
                            field = null;
                        });
                    }

                    Table.PropertyChanged -= Table_PropertyChanged;
                    Table = null;
                    NavTable = null;
                    GetFieldCaptionFunction = null;
                    GetTableCaptionFunction = null;
                }

                Disposed = true;
            }
        }

        private void Help(object parameter)
        {
            // Carries no field number, so the receiver shows table-level help.
            var e = new HelpRequestedEventArgs(NavTable.Number);
            OnHelpRequested(e);
        }

        private void RequestHelp(object sender, HelpRequestedEventArgs e)
        {
            // Re-raises a field's request with the same arguments, keeping both its table and
            // field numbers.
            OnHelpRequested(e);
        }
    }
}
