#region Usings

using TalbeTia.UI;
using TalbeTia.UI.ViewModels;
using Telrirex.Data;
using Telrirex.Data.Shared;
using GartaDex;
using System;
using System.Collections.ObjectModel;

#endregion Usings

namespace Telrirex.Scheduler.ViewModels
{
   [System.Reflection.Obfuscation(Exclude = true)]
   internal class TableViewModel : ViewModelBase, ISelectableSchemaObject
   {
      #region Members
      private bool myIsSelected;

      /// <summary>
      /// Gets or sets whether the table is selected.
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

      /// <summary>
      /// Gets or sets whether the child items should be shown or not for this table.
      /// </summary>
      public bool ShowChildren { get; set; }

      /// <summary>
      /// Gets the table Name
      /// </summary>
      public String Name
      {
         get { return Table?.Name; }
      }

      /// <summary>
      /// Gets the Table Display Name
      /// </summary>
      public String DisplayName
      {
         get { return Table?.DisplayName; }
      }

      /// <summary>
      /// Gets or sets the table/view as favorite.
      /// </summary>
      public bool IsFavorite
      {
         // With no table, the default value false is returned.
         get { return Table != null ? Table.IsFavorite : default; }
         set
         {
            // With a null table, null differs from value, so the next line would dereference null.
            if (Table?.IsFavorite != value)
            {
               Table.IsFavorite = value;
               OnPropertyChanged("IsFavorite");
            }
         }
      }

      /// <summary>
      /// Gets whether a field cache is required.
      /// </summary>
      public bool FieldCacheRequired
      {
         // True only when a table exists and has no primary key; with no table, null is not equal
         // to 0, so false.
         get { return Table?.PrimaryKey.Count == 0; }
      }

      /// <summary>
      /// Gets the child items for this table.
      /// </summary>
      public ObservableCollection<ISelectableSchemaObject> Children { get; } = new ObservableCollection<ISelectableSchemaObject>();

      /// <summary>
      /// Gets the caption to use when the item is dragged and dropped.
      /// </summary>
      public String DropCaption
      {
         get { return Table?.ToString(); }
      }

      private TableInfo Table { get; set; }
      #endregion Members

      #region Construction

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="table">Table for this view model.</param>
      public TableViewModel(TableInfo table)
      {
         Table = table;
      }
      #endregion Construction
   }
}
