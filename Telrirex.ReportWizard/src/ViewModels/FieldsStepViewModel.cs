/*
 * Lists the fields of the chosen table and keeps a numbered list of the ticked ones. Setting Table
 * runs LoadFields, which reads the fields from the data source named by DataSourceInfo, in Company
 * when the source supports companies. So DataSourceInfo and Company must be set before Table. Each
 * field view model's IsSelected change goes through Field_PropertyChanged, which adds it to or
 * removes it from SelectedFields and renumbers Position. SelectAll and RestoreValues work only by
 * setting IsSelected, so they use the same path.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.ReportWizard.ViewModels
{
    /// <summary>
    /// The fields step: the fields of the table chosen on the data source step, and the ones the
    /// user ticks for the report, numbered in the order they were ticked.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class FieldsStepViewModel : StepViewModel
    {
        private TableViewModel myTable;
        private bool mySelectAll;
        private List<FieldViewModel> myPreviousAvailable = new List<FieldViewModel>();
        private List<FieldViewModel> myPreviousSelected = new List<FieldViewModel>();

        public FieldsStepViewModel()
            : base(StringResources.FieldsCaption, "", StringResources.FieldsPageCaption, StringResources.FieldsPageMessage)
        {
        }

        public ObservableCollection<FieldViewModel> AvailableFields { get; } = new ObservableCollection<FieldViewModel>();

        public ObservableCollection<FieldViewModel> SelectedFields { get; } = new ObservableCollection<FieldViewModel>();

        public DataSourceInfo DataSourceInfo { get; set; }

        public string Company { get; set; }

        /// <summary>
        /// Another table reloads the fields from the data source and drops the selection.
        /// </summary>
        public TableViewModel Table
        {
            get { return myTable; }
            set
            {
                // The second test also reloads whenever the current table has no name. For
                // example, setting null over null still runs LoadFields, which clears both lists.
                if (myTable?.Name != value?.Name || myTable?.Name == null)
                {
                    myTable = value;
                    LoadFields();
                    OnPropertyChanged(nameof(Table));
                }
            }
        }

        public bool SelectAll
        {
            get { return mySelectAll; }
            set
            {
                if (mySelectAll != value)
                {
                    mySelectAll = value;
                    // Each change raises IsSelected, so the handler appends fields to
                    // SelectedFields in AvailableFields order. Ticking all fields numbers them
                    // 1..n in the order they are listed.
                    AvailableFields.ForEach(f => f.IsSelected = value);
                    OnPropertyChanged(nameof(SelectAll));
                }
            }
        }

        public void StoreValues()
        {
            // Only the lists are new; the FieldViewModel objects are shared with the live
            // collections. Their IsSelected and Position are not kept, which is why RestoreValues
            // recomputes IsSelected.
            myPreviousAvailable = AvailableFields.ToList();
            myPreviousSelected = SelectedFields.ToList();
        }

        public void RestoreValues()
        {
            Fill(AvailableFields, myPreviousAvailable);
            Fill(SelectedFields, myPreviousSelected);
            // Re-ticking runs the handler, whose Contains check keeps restored selected fields
            // from being added twice. It then renumbers their positions.
            AvailableFields.ForEach(f => f.IsSelected = SelectedFields.Contains(f));
        }

        private void LoadFields()
        {
            // Unsubscribe before clearing, so discarded view models can no longer change
            // SelectedFields.
            AvailableFields.ForEach(f => f.PropertyChanged -= Field_PropertyChanged);
            AvailableFields.Clear();
            SelectedFields.Clear();
            if (myTable?.Name == null || DataSourceInfo == null)
            {
                return;
            }

            var dataSource = DataSourceManager.Instance.OpenDataSource(DataSourceInfo.Name, false);
            try
            {
                if (dataSource.Info.SupportsCompanies)
                {
                    dataSource.OpenCompany(Company);
                }

                // The finally block below closes the data source even if opening the company or
                // reading the table's fields throws.
                foreach (FieldInfo field in dataSource.Schema.Tables[myTable.Name].Fields)
                {
                    var fieldViewModel = new FieldViewModel(field);
                    fieldViewModel.PropertyChanged += Field_PropertyChanged;
                    AvailableFields.Add(fieldViewModel);
                }
            }
            finally
            {
                dataSource.Close();
            }
        }

        private void Fill(ObservableCollection<FieldViewModel> fields, List<FieldViewModel> values)
        {
            fields.Clear();
            fields.AddRange(values);
            if (fields == AvailableFields)
            {
                fields.ForEach(f =>
                {
                    // Removing before adding leaves exactly one handler on each field, whether or
                    // not it was already subscribed.
                    f.PropertyChanged -= Field_PropertyChanged;
                    f.PropertyChanged += Field_PropertyChanged;
                });
            }
        }

        /// <summary>
        /// A ticked field goes to the end of the report's columns; an unticked one leaves and the
        /// rest close up.
        /// </summary>
        private void Field_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var field = (FieldViewModel)sender;
            if (e.PropertyName != nameof(FieldViewModel.IsSelected))
            {
                return;
            }

            // The Contains guard matters when IsSelected is set to true on a field that is already
            // listed, as RestoreValues does. Equality is by the underlying FieldInfo.
            if (field.IsSelected && !SelectedFields.Contains(field))
            {
                SelectedFields.Add(field);
            }
            else if (!field.IsSelected)
            {
                SelectedFields.Remove(field);
            }

            // Numbering starts again at 1 after every change. For example, with A=1, B=2, C=3
            // ticked, unticking B gives A=1, C=2.
            int position = 1;
            SelectedFields.ForEach(f => f.Position = position++);
        }
    }
}
