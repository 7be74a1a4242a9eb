/*
 * Models one numbered filter row: the user picks a field and types a string value or picks one
 * from a lookup of distinct values. Captions carry the row position, and Update renumbers the row
 * and rebuilds its field list without the fields other rows have chosen. Lookup opens the named
 * data source, runs a limited distinct query on the selected field, closes the source, and shows
 * the values in a dialog whose chosen value becomes FilterValue when the dialog returns true.
 */
#region Usings

using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.ViewModels;
using TalbeTia.UI.Windows;
using Telrirex.Data.Shared;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

#endregion Usings

namespace Telrirex.Scheduler.ViewModels
{
   [System.Reflection.Obfuscation(Exclude = true)]
   internal class StringFilterViewModel : ReportFilterItemViewModelBase
   {
      #region Members

      private FieldViewModel mySelectedFilterField;
      public override FieldViewModel SelectedField
      {
         get { return mySelectedFilterField; }
         // Choosing a different field clears the typed value and raises CanFilter so bound
         // controls update.
         set
         {
            if (mySelectedFilterField != value)
            {
               mySelectedFilterField = value;
               // Clear out the filter value
               FilterValue = String.Empty;
               OnPropertyChanged("SelectedField");
               OnPropertyChanged("CanFilter");
            }
         }
      }

      private string myFilterValue;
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

      public bool CanFilter
      {
         get
         {
            return SelectedField != null;
         }
      }

      /// <summary>
      /// Gets the command to look up filter values.
      /// </summary>
      public ICommand LookupCommand
      {
         get;
         private set;
      }
      #endregion Members

      #region Construction

      public StringFilterViewModel(List<FieldViewModel> availableFilterFields, int filterPosition, ICommand removeFilterCommand, TableViewModel table, String dataSourceName)
         : base(availableFilterFields, filterPosition, removeFilterCommand, table, dataSourceName)
      {
         ItemCaption = String.Format(StringResources.FilterFieldNumberCaption, filterPosition);
         FilterValueCaption = String.Format(StringResources.FilterValueNumberCaption, filterPosition);
         FilterValue = String.Empty;

         // The lookup is enabled only while a field is selected.
         LookupCommand = new Command(param => Lookup(), o => SelectedField != null);
      }

      #endregion Construction

      #region Methods

      /// <summary>
      /// Current field and value are saved before AvailableFields is cleared, then restored. The
      /// caller's availableFields list is itself changed: for example, with fields A, B, C, other
      /// rows using B and this row using A, B is removed and A and C remain.
      /// </summary>
      public override void Update(List<FieldViewModel> availableFields, List<FieldViewModel> selectedFields, int itemPosition)
      {
         var selectedField = SelectedField;
         var filterValue = FilterValue;

         ItemCaption = String.Format(StringResources.FilterFieldNumberCaption, itemPosition);
         FilterValueCaption = String.Format(StringResources.FilterValueNumberCaption, itemPosition);

         AvailableFields.Clear();
         SelectedField = selectedField;
         FilterValue = filterValue;

         foreach (var childField in selectedFields)
         {
            if (selectedField != childField)
            {
               availableFields.Remove(childField);
            }
         }

         AvailableFields.AddRange(availableFields);
      }

      /// <summary>
      /// Displays the Filter Lookup window
      /// </summary>
      private void Lookup()
      {
         // LookupValues has already shown its message before rethrowing, so a failed query just
         // ends the lookup.
         Object[,] values;
         try
         {
            values = LookupValues();
         }
         catch (BelroTiaException)
         {
            // LookupValues has already shown the error.
            return;
         }
         var caption = String.Empty;

         FilterLookupViewModel viewModel = new FilterLookupViewModel(caption, values, new StringCollection() { SelectedField.Name }, true);
         Window window = new TalbeTia.UI.Views.FilterLookupWindow(viewModel);
         var helper = new WindowInteropHelper(window);
         // The dialog is owned through a window handle, so it centres on the wizard.
         helper.Owner = BatchReportWizardViewModel.WindowHandle;

         window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
         window.Title = StringResources.FilterCaption;

         // The value is copied only when the dialog returns true; cancelling keeps the old value.
         if (window.ShowDialog().Value)
         {
            FilterValue = viewModel.Value;
         }
      }

      private Object[,] LookupValues()
      {
         // Starting from null lets the finally block skip Close when OpenDataSource itself throws.
         Telrirex.Data.IJetDataSource dataSource = null;

         try
         {
            dataSource = DataSourceManager.Instance.OpenDataSource(DataSourceName, false);

            // Create a query
            QueryInfo query = new QueryInfo(QueryTypes.Distinct, Table.Name, SelectedField.Name)
            {
               Limit = JetSettings.Instance.LookupValueLimit,
               ScanLimit = JetSettings.Instance.LookupScanLimit,
               SmartLookup = true
            };

            // The as cast gives null when the query result is not a two-dimensional object array.
            return dataSource.ExecuteQuery(query) as Object[,];
         }
         catch (BelroTiaException ex)
         {
            JetMessageBoxNoHeader.Show(String.Format(StringResources.BadDataSourceMessage, DataSourceName, Environment.NewLine, ex.GetErrorMessage(false)), ExcelContext.Instance.Handle, JetDialogIcon.Error);
            throw;
         }
         finally
         {
            dataSource?.Close();
         }
      }
      #endregion Methods
   }
}
