/*
 * View model for one sort level. It offers ascending and descending directions, carries a numbered
 * caption that uses SortByCaption for position 1 and ThenByCaption after, and lets the owner
 * rebuild its field list through Update so that fields used by other levels drop out. SortEnabled
 * is derived from SelectedField, and the instance listens to its own PropertyChanged to announce
 * SortEnabled whenever SelectedField changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Telrirex.Data.Shared;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.ReportWizard.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class SortViewModel : ReportFilterItemViewModelBase
    {
        #region Public Properties
        /// <summary>
        /// Created on first read, so SortDirections never returns null and the constructor can fill
        /// it directly.
        /// </summary>
        private ObservableCollection<SortDirectionViewModel> mySortDirections;
        public ObservableCollection<SortDirectionViewModel> SortDirections
        {
            get
            {
                if (mySortDirections == null)
                {
                    mySortDirections = new ObservableCollection<SortDirectionViewModel>();
                }
                return mySortDirections;
            }
        }

        /// <summary>
        /// A plain auto-property, so an assignment from code raises no change notice to bindings.
        /// </summary>
        public SortDirectionViewModel SelectedSortDirection { get; set; }

        /// <summary>
        /// True once a field is chosen. Its change notice comes from SortViewModel_PropertyChanged,
        /// not from this getter.
        /// </summary>
        public bool SortEnabled
        {
            get { return (SelectedField != null); }            
        }
        #endregion

        #region Constructors
        public SortViewModel(List<FieldViewModel> availableSortFields, int sortPosition, ICommand removeSortCommand, TableViewModel table, string dataSourceName)
            : base(availableSortFields, sortPosition, removeSortCommand, table, dataSourceName)
        {
            // Ascending is added first, so FirstOrDefault below makes it the default direction.
            SortDirections.AddRange(new[]
                                        {
                                            new SortDirectionViewModel
                                                {
                                                    Name = StringResources.AscendingCaption,
                                                    Value = SortTypes.Ascending
                                                },
                                            new SortDirectionViewModel
                                                {
                                                    Name = StringResources.DescendingCaption,
                                                    Value = SortTypes.Descending
                                                }
                                        });
            // For example, position 1 gives "1. " followed by SortByCaption, and position 2 gives
            // "2. " followed by ThenByCaption.
            ItemCaption = (sortPosition == 1)
                              ? string.Format("{0}. {1}", sortPosition, StringResources.SortByCaption)
                              : string.Format("{0}. {1}", sortPosition, StringResources.ThenByCaption);
            SelectedSortDirection = SortDirections.FirstOrDefault();
            // Attached last; the handler turns each SelectedField notice into a SortEnabled
            // notice.
            PropertyChanged += SortViewModel_PropertyChanged;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Rebuilds this level's choices at a possibly new position. Fields that other levels have
        /// selected are removed from availableSortFields before the rest is added. For example,
        /// with fields A, B and C, this level on B and another level on A, selectedSortFields {A,
        /// B} leaves B and C. The passed list is changed in place, so sharing one list between
        /// levels would carry removals across them.
        /// </summary>
        public override void Update(List<FieldViewModel> availableSortFields, List<FieldViewModel> selectedSortFields, int sortPosition)
        {
            // Saved before the clear and written back after it, so the level keeps its choice even
            // if clearing the list resets the selection.
            var selectedField = SelectedField;
            ItemCaption = (sortPosition == 1)
                              ? string.Format("{0}. {1}", sortPosition, StringResources.SortByCaption)
                              : string.Format("{0}. {1}", sortPosition, StringResources.ThenByCaption);
            AvailableFields.Clear();
            SelectedField = selectedField;

            foreach (var field in selectedSortFields)
            {
                // The comparison is by reference, so this level's own field is kept only when the
                // same FieldViewModel instance appears in both lists.
                if (selectedField == field)
                {
                    continue;
                }
                availableSortFields.Remove(field);
            }

            AvailableFields.AddRange(availableSortFields);
        }
        #endregion

        #region Private Methods
        private void SortViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Names are matched as strings, so renaming SelectedField would silently stop
                // SortEnabled notices.
                case "SelectedField":
                    OnPropertyChanged("SortEnabled");
                    break;
            }
        }
        #endregion
    }

    /// <summary>
    /// Pairs a display caption with the SortTypes value it stands for; SortViewModel fills Name
    /// from string resources.
    /// </summary>
    internal class SortDirectionViewModel
    {
        public string Name { get; set; }
        public SortTypes Value { get; set; }
    }
}
