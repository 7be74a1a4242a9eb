/*
 * View model for one text filter row: the user picks a field and types or looks up a value, and
 * the owner renumbers the row and refreshes its field list through Update. Changing SelectedField
 * empties FilterValue and announces CanFilter. LookupCommand opens the data source, runs a
 * distinct-value query on the chosen field, shows the results in a modal FilterLookupWindow and
 * copies the picked value into FilterValue. Query errors are shown in a message box inside
 * LookupValues and then rethrown, so Lookup stops before opening the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Input;
using TalbeTia.UI.ViewModels;
using TalbeTia.UI.Views;
using TalbeTia.UI.Windows;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.ReportWizard.ViewModels
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [Obfuscation(Exclude = true)]
    internal class StringFilterViewModel : ReportFilterItemViewModelBase
    {
        #region Properties
        private FieldViewModel mySelectedFilterField;
        /// <summary>
        /// Overrides the base property with its own backing field. A real change first empties
        /// FilterValue, so a value entered for the old field is not kept, then raises SelectedField
        /// and CanFilter notices. Assigning the same instance again does nothing.
        /// </summary>
        public override FieldViewModel SelectedField
        {
            get { return mySelectedFilterField; }
            set
            {
                if (mySelectedFilterField != value)
                {
                    mySelectedFilterField = value;
                    FilterValue = string.Empty;
                    OnPropertyChanged("SelectedField");
                    OnPropertyChanged("CanFilter");
                }
            }
        }

        private string myFilterValue;
        /// <summary>
        /// String != compares content, so assigning an equal string raises no notice.
        /// </summary>
        public string FilterValue
        {
            get { return myFilterValue; }
            set
            {
                if (myFilterValue != value)
                {
                    myFilterValue = value;
                    OnPropertyChanged("FilterValue");
                }
            }
        }

        private string myFilterValueCaption;
        public string FilterValueCaption
        {
            get { return myFilterValueCaption; }
            set
            {
                if (myFilterValueCaption != value)
                {
                    myFilterValueCaption = value;
                    OnPropertyChanged("FilterValueCaption");
                }
            }
        }

        private bool myIsReportOption;
        public bool IsReportOption
        {
            get { return myIsReportOption; }
            set
            {
                if (myIsReportOption != value)
                {
                    myIsReportOption = value;
                    OnPropertyChanged("IsReportOption");
                }
            }
        }

        /// <summary>
        /// Matches the LookupCommand can-execute test. Its notice is raised by the SelectedField
        /// setter, since this getter has no setter of its own.
        /// </summary>
        public bool CanFilter
        {
            get { return (SelectedField != null); }
        }

        public ICommand LookupCommand { get; private set; }
        #endregion

        #region Constructors
        public StringFilterViewModel(List<FieldViewModel> availableFilterFields, int filterPosition, 
            ICommand removeFilterCommand, TableViewModel table, string dataSourceName)
            : base(availableFilterFields, filterPosition, removeFilterCommand, table, dataSourceName)
        {
            // Both resources are format strings whose {0} receives the position, e.g. 3 for the
            // third filter row.
            ItemCaption = string.Format(StringResources.FilterFieldNumberCaption, filterPosition);
            FilterValueCaption = string.Format(StringResources.FilterValueNumberCaption, filterPosition);
            // myFilterValue starts null, so this raises a FilterValue notice and the value starts
            // as empty rather than null.
            FilterValue = string.Empty;

            
            // Can-execute matches CanFilter, so a lookup is possible only once a field is chosen.
            LookupCommand = new Command(param => Lookup(), o => (SelectedField != null));
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Does the same rebuild as the sort rows, including reference comparison and in-place
        /// removal from availableFilterFields. FilterValue is also saved and restored, because the
        /// SelectedField setter empties it whenever the field changes.
        /// </summary>
        public override void Update(List<FieldViewModel> availableFilterFields, List<FieldViewModel> selectedFilterFields, int filterPosition)
        {
            var selectedField = SelectedField;
            var filterValue = FilterValue;
            ItemCaption = string.Format(StringResources.FilterFieldNumberCaption, filterPosition);
            FilterValueCaption = string.Format(StringResources.FilterValueNumberCaption, filterPosition);
            AvailableFields.Clear();
            SelectedField = selectedField;
            // Must come after the SelectedField restore, since that setter clears FilterValue on
            // any real change.
            FilterValue = filterValue;

            foreach (var field in selectedFilterFields)
            {
                if (selectedField == field)
                {
                    continue;
                }
                availableFilterFields.Remove(field);
            }

            AvailableFields.AddRange(availableFilterFields);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// If LookupValues fails, it has already shown its own error box and this method returns.
        /// Otherwise a modal FilterLookupWindow, owned by and centred on the wizard window, lists
        /// the values for the chosen field. Only a true dialog result copies the picked value into
        /// FilterValue; cancelling leaves it unchanged.
        /// </summary>
        private void Lookup()
        {
            object[,] dataValues;
            try
            {
                dataValues = LookupValues();
            }
            catch (BelroTiaException)
            {
                // LookupValues has already shown the error.
                return;
            }
            // The initial value passed to FilterLookupViewModel is always the empty string, not
            // the current FilterValue.
            const string selectedValue = "";
            var fields = new StringCollection();
            fields.Add(SelectedField.Name);

            var viewModel = new FilterLookupViewModel(selectedValue, dataValues, fields, true);
            var window = new FilterLookupWindow(viewModel);
            // The owner is available only as a native handle, ReportWizardViewModel.WindowHandle,
            // so WindowInteropHelper sets it; CenterOwner then centres the dialog on that window.
            var helper = new System.Windows.Interop.WindowInteropHelper(window) {Owner = ReportWizardViewModel.WindowHandle };
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            window.Title = StringResources.FilterCaption;
            // ShowDialog returns a nullable bool, and Value is true only when the dialog was
            // accepted.
            var result = window.ShowDialog();
            if (result.Value)
            {
                FilterValue = viewModel.Value;
            }
        }

        /// <summary>
        /// Opens the named data source and runs a Distinct query on the selected field of Table.
        /// The query is capped by the lookup value and scan limits from JetSettings, with
        /// SmartLookup on. The result comes back as a two-dimensional array, or null when
        /// ExecuteQuery returns another shape. The data source is closed in finally on every path,
        /// including after an error.
        /// </summary>
        private object[,] LookupValues()
        {
            ITelrirexDataSource dataSource = null;
            try
            {
                dataSource = DataSourceManager.Instance.OpenDataSource(DataSourceName, false);

                var query = new QueryInfo(QueryTypes.Distinct, Table.Name, SelectedField.Name)
                                          {
                                              Limit = TalbeTia.JetSettings.Instance.LookupValueLimit,
                                              ScanLimit = TalbeTia.JetSettings.Instance.LookupScanLimit,
                                              SmartLookup = true
                                          };
                return dataSource.ExecuteQuery(query) as object[,];
            }
            catch(BelroTiaException e)
            {
                // The message combines the data source name, a line break and the error text. The
                // box is parented to ExcelContext.Instance.Handle rather than the wizard window.
                TelrirexMessageBoxNoHeader.Show(string.Format(StringResources.BadDataSourceMessage, DataSourceName, Environment.NewLine, e.GetErrorMessage(false)),
                    ExcelContext.Instance.Handle, TelrirexDialogIcon.Error, null, null, null, TelrirexDialogButtons.Ok);

                // A bare throw keeps the original stack trace and lets Lookup return without
                // opening the window.
                throw;
            }
            finally
            {
                if (dataSource != null)
                {
                    dataSource.Close();
                }
            }
        }
        #endregion
    }
}
