/*
 * Wraps a TableInfo for selection lists. Name, display name, favourite flag, primary-key check and
 * drop caption are read through to the wrapped table, while IsSelected and ShowChildren are held
 * on the view model itself. Each read-through getter copes with a null table by returning null or
 * false.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using TalbeTia.UI;
using Telrirex.Data;
using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.ReportWizard.ViewModels
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [Obfuscation(Exclude = true)]
    internal class TableViewModel : ViewModelBase, ISelectableSchemaObject
    {
        #region Properties
        private bool myIsSelected;
        /// <summary>
        /// Raises a notice only when the value actually changes.
        /// </summary>
        public bool IsSelected
        {
            get { return myIsSelected; }
            set
            {
                if (myIsSelected != value)
                {
                    myIsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool ShowChildren { get; set; }

        public string Name
        {
            get
            {
                return Table?.Name;
            }
        }

        public string DisplayName
        {
            get
            {
                return Table?.DisplayName;
            }
        }

        public bool IsFavorite
        {
            get
            {
                return Table != null && Table.IsFavorite;
            }
            set
            {
                // The new flag is written to the wrapped TableInfo itself, and a notice is raised
                // only when it differs from the current one.
                if (Table?.IsFavorite != value)
                {
                    Table.IsFavorite = value;
                    OnPropertyChanged("IsFavorite");
                }
            }
        }

        private TableInfo Table { get; set; }

        public bool FieldCacheRequired
        {
            get
            {
                // True only for a table with no primary key columns. With a null table the lifted
                // comparison of null with 0 gives false.
                return (Table?.PrimaryKey.Count == 0);
            }
        }

        public ObservableCollection<ISelectableSchemaObject> Children { get; }

        public string DropCaption
        {
            // Returns whatever TableInfo.ToString gives, or null without a table.
            get { return Table?.ToString(); }
        }
        #endregion

        #region Constructors
        public TableViewModel(TableInfo table)
        {
            Table = table;
        }
        #endregion
    }
}
