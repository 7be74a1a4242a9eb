/*
 * Base for one row of a filter or grouping step: the fields the row may choose from, its chosen
 * field, a numbered caption and the command that removes it. The owning step calls Update whenever
 * any row's choice changes, and subclasses rebuild AvailableFields there.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

using GartaDex;

namespace Telrirex.ReportWizard.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal abstract class ReportFilterItemViewModelBase : ViewModelBase
    {
        #region Fields
        ObservableCollection<FieldViewModel> myAvailableFields;
        FieldViewModel mySelectedField;
        string myItemCaption;
        #endregion Fields

        #region Public Properties
        /// <summary>
        /// Created on first use so the constructor can fill it.
        /// </summary>
        public ObservableCollection<FieldViewModel> AvailableFields { get { return myAvailableFields ?? (myAvailableFields = new ObservableCollection<FieldViewModel>()); } }
        public virtual FieldViewModel SelectedField
        {
            get { return mySelectedField; }
            set
            {
                // Only a real change raises the notification; the owning step listens for it and
                // then rebuilds the options of every row.
                if(mySelectedField != value)
                {
                    mySelectedField = value;
                    OnPropertyChanged(nameof(SelectedField));
                }
            }
        }
        public string ItemCaption
        {
            get { return myItemCaption; }
            set
            {
                if(myItemCaption != value)
                {
                    myItemCaption = value;
                    OnPropertyChanged(nameof(ItemCaption));
                }
            }
        }
        public ICommand RemoveItemCommand { get; set; }
        public TableViewModel Table { get; set; }
        public string DataSourceName { get; set; }
        #endregion Public Properties

        #region C'Tors
        protected ReportFilterItemViewModelBase(List<FieldViewModel> availableFields, int itemPosition, ICommand removeItemCommand, TableViewModel table, string dataSourceName)
        {
            // The given fields are copied into this row's own collection, whose contents later
            // Update calls replace.
            AvailableFields.AddRange(availableFields);
            RemoveItemCommand = removeItemCommand;
            Table = table;
            DataSourceName = dataSourceName;
        }
        #endregion C'Tors

        #region Methods
        /// <summary>
        /// availableFields is the step-wide list, selectedFields holds each row's choice (null for
        /// a row without one), and itemPosition is the 1-based row number.
        /// </summary>
        public abstract void Update(List<FieldViewModel> availableFields, List<FieldViewModel> selectedFields, int itemPosition);
        #endregion Methods
    }
}
