/*
 * Shared logic of the wizard steps that hold a list of rows, each choosing one field. Rows are
 * added through AddCommand, which runs only while the canAddItem delegate allows it, and removed
 * through RemoveCommand. Whenever a row is added or removed, or a row's SelectedField changes,
 * Update renumbers every row and gives it the step's fields minus those picked by the other rows.
 * Refresh keeps the rows in step with the chosen data source, company, table and field list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

using GartaDex;
using GartaDex.Resources;

namespace Telrirex.ReportWizard.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal abstract class ReportFilterItemsViewModelBase : StepViewModel
    {
        #region Fields
        ObservableCollection<FieldViewModel> myAvailableFields;
        ObservableCollection<ReportFilterItemViewModelBase> myItems;
        #endregion Fields

        #region Public Properties
        public ObservableCollection<FieldViewModel> AvailableFields { get { return myAvailableFields ?? (myAvailableFields = new ObservableCollection<FieldViewModel>()); } }
        /// <summary>
        /// Rows without a chosen field are left out.
        /// </summary>
        public IEnumerable<ReportFilterItemViewModelBase> ValidItems { get { return Items.Where((i) => i.SelectedField != null); } }
        public ObservableCollection<ReportFilterItemViewModelBase> Items { get { return myItems ?? (myItems = new ObservableCollection<ReportFilterItemViewModelBase>()); } }
        public ICommand AddCommand { get; set; }
        public ICommand RemoveCommand { get; set; }
        protected TableViewModel Table { get; set; }
        protected string DataSourceName { get; set; }
        protected string CompanyName { get; set; }
        Func<bool> CanAddItem { get; }
        #endregion Public Properties

        #region C'Tors
        public ReportFilterItemsViewModelBase(Func<bool> canAddItem, string name, string tooltip, string header, string subHeader) : base(name, tooltip, header, subHeader)
        {
            CanAddItem = canAddItem ?? throw new ArgumentNullException(nameof(canAddItem));
            AddCommand = new Command(() => AddItem(), (param) => CanAddCommand(param));
            // The parameter is cast to a row; anything else reaches RemoveItem as null, and
            // Items.Remove then finds nothing.
            RemoveCommand = new Command((param) => RemoveItem(param as ReportFilterItemViewModelBase), (o) => true);
        }
        #endregion C'Tors

        #region Methods
        public abstract void AddItem();
        public void AddItem(ReportFilterItemViewModelBase newItem)
        {
            // Subscribing here means later SelectedField changes on this row trigger Update.
            newItem.PropertyChanged += Items_OnPropertyChanged;
            Items.Add(newItem);
            Update();
        }
        public void Update()
        {
            int position = 0;
            // Snapshot of each row's choice, with null for a row that has none, taken once so
            // every row sees the same set.
            List<FieldViewModel> fields = Items.Select(v => v.SelectedField).ToList();
            foreach(ReportFilterItemViewModelBase item in Items)
            {
                // The handler is detached while the row updates itself, so SelectedField changes
                // made inside item.Update do not re-enter this method.
                item.PropertyChanged -= new PropertyChangedEventHandler(Items_OnPropertyChanged);
                // Each row gets a fresh copy of AvailableFields because GroupViewModel.Update
                // removes entries from the list it receives; positions run 1, 2, 3 in Items order.
                item.Update(AvailableFields.ToList(), fields, ++position);
                item.PropertyChanged += new PropertyChangedEventHandler(Items_OnPropertyChanged);

                // Set inside the loop, so with no rows this method leaves ErrorText unchanged;
                // RemoveItem sets it again after calling Update.
                ErrorText = !CanAddItem() ? StringResources.MaximumFilterCountReachedMessage : string.Empty;
            }
        }
        public void RemoveItem(string deletedFieldName)
        {
            // Only the first row whose chosen field has this name is removed; a row without a
            // choice never matches.
            ReportFilterItemViewModelBase removedItem = Items.FirstOrDefault((i) => i.SelectedField?.Name == deletedFieldName);
            if(removedItem != null)
            {
                RemoveItem(removedItem);
            }
        }
        public void Refresh(string dataSourceName, string company, TableViewModel table, IEnumerable<FieldViewModel> fields)
        {
            ErrorText = !CanAddItem() ? StringResources.MaximumFilterCountReachedMessage : string.Empty;
            bool hasChanges = false;
            // A change of data source, company or table name drops all rows. table must not be
            // null, since its Name is read unconditionally.
            if(DataSourceName != dataSourceName || CompanyName != company || Table?.Name != table.Name)
            {
                DataSourceName = dataSourceName;
                CompanyName = company;
                Table = table;
                Items.Clear();
                hasChanges = true;
            }
            // Both sets use FieldViewModel's default equality. For example, available A, B, C and
            // new fields B, C, D give A as removed and D as added, so the row on A is dropped and
            // the list becomes B, C, D.
            IEnumerable<FieldViewModel> removedFields = AvailableFields.Except(fields);
            IEnumerable<FieldViewModel> addedFields = fields.Except(AvailableFields);

            if(removedFields.Any())
            {
                //Remove sub items
                removedFields.ForEach((f) => RemoveItem(f.Name));
                hasChanges = true;
            }
            // Added fields remove no rows but still require the lists to be rebuilt.
            if(addedFields.Any())
            {
                hasChanges = true;
            }
            // If source, company, table and fields are all unchanged, the rows and their options
            // are left untouched.
            if(hasChanges)
            {
                AvailableFields.Clear();
                AvailableFields.AddRange(fields);
                Update();
            }
        }
        #endregion Methods

        #region Private Methods
        void RemoveItem(ReportFilterItemViewModelBase deletedItem)
        {
            Items.Remove(deletedItem);
            Update();

            ErrorText = !CanAddItem() ? StringResources.MaximumFilterCountReachedMessage : string.Empty;
        }
        bool CanAddCommand(object param)
        {
            // The command parameter is ignored; only the delegate decides.
            return CanAddItem();
        }
        void Items_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of chosen field affects the other rows' options, so every other
            // property change is ignored.
            if(e.PropertyName == "SelectedField")
            {
                Update();
            }
        }
        #endregion Private Methods
    }
}
