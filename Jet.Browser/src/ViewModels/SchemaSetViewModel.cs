/*
 * Presents one schema of a data source, named by Name and opened as a company where the source
 * supports it, as a bindable list of table view models. Tables loads on its first read through
 * GetTables, which opens the source, filters and sorts its tables, subscribes to each table's
 * PropertyChanged and IsBusy events, then closes the source. FavoriteTables is derived from Tables
 * and rebuilt after a table's favorite flag changes. CurrentTable picks a default table on its
 * first read and selects that table's first field. Busy notifications from loading and from tables
 * are relayed through IsBusy, and Dispose detaches and disposes tables only if they were loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Framework;
using Telrirex.Services.Shared.Models;
using GartaDex;

namespace Telrirex.Browser.ViewModels
{
    internal class SchemaSetViewModel : ViewModelBase, IDisposable
    {
        #region Public Event

        /// <summary>
        /// The custom accessors hold each handler at most once: adding a delegate already in the
        /// invocation list does nothing, and so does removing one that is absent.
        /// </summary>
        public event EventHandler<BusyEventArgs> IsBusy
        {
            add
            {
                if (IsBusyDelegate == null || !IsBusyDelegate.GetInvocationList().Contains(value))
                    IsBusyDelegate = (EventHandler<BusyEventArgs>)Delegate.Combine(IsBusyDelegate, value);
            }
            remove
            {
                if (IsBusyDelegate != null && IsBusyDelegate.GetInvocationList().Contains(value))
                    IsBusyDelegate = (EventHandler<BusyEventArgs>)Delegate.Remove(IsBusyDelegate, value);
            }
        }

        #endregion

        #region Public Properties

        public string Name { get; private set; }

        public virtual TableViewModel CurrentTable
        {
            get
            {
                // Defaults on the first read or while no table is set, and favorites win: with
                // favorites [B] and tables [A, B], B is chosen. Reading HasFavorites here goes
                // through FavoriteTables and Tables, so this can trigger the table load. If both
                // lists are empty, the field stays null.
                if (myCurrentTable == null || CurrentTableFirstPass)
                {
                    if (HasFavorites)
                        myCurrentTable = FavoriteTables[0];
                    else if (Tables.Count > 0)
                        myCurrentTable = Tables[0];

                    // Only the first time
                    CurrentTableFirstPass = false;
                    // The flag is cleared first because SelectFirstField reads CurrentTable again,
                    // and with the flag still set the getter would re-enter this block.
                    SelectFirstField();
                }

                return myCurrentTable;
            }
            set
            {
                // This is a reference comparison, so assigning the same table raises nothing and
                // does not reselect a field.
                if (value != myCurrentTable)
                {
                    // Moves the busy subscription from the previous table to the new one.
                    if (myCurrentTable != null)
                        myCurrentTable.IsBusy -= Table_IsBusy;

                    myCurrentTable = value;

                    if (myCurrentTable != null)
                    {
                        myCurrentTable.IsBusy += Table_IsBusy;
                        SelectFirstField();
                    }

                    OnPropertyChanged("CurrentTable");
                    // ShowFavoriteFields depends on whether the current table has favorite fields,
                    // so it is refreshed too.
                    OnPropertyChanged("ShowFavoriteFields");
                }
            }
        }

        public virtual object CurrentSchemaObject
        {
            get { return myCurrentSchemaObject; }
            set
            {
                if (value != myCurrentSchemaObject)
                {
                    myCurrentSchemaObject = value;
                    OnPropertyChanged("CurrentSchemaObject");
                }
            }
        }

        public bool HasFavorites
        {
            get { return FavoriteTables.Count > 0; }
        }

        public bool ShowFavorites
        {
            get { return (bool)Info.DisplayFavorites; }
            set
            {
                // The setting lives on the shared Info. Tables and ShowFavoriteFields are notified
                // as well because their bound views depend on the mode.
                if (Info.DisplayFavorites.Value != value)
                {
                    Info.DisplayFavorites = (SettingValue<bool>)value;
                    OnPropertyChanged("ShowFavorites");
                    OnPropertyChanged("Tables");
                    OnPropertyChanged("ShowFavoriteFields");
                }
            }
        }

        public bool ShowFavoriteFields
        {
            get
            {
                // A favorited table with no favorite fields still shows all fields, even in
                // favorites mode.
                if (CurrentTable != null && CurrentTable.IsFavorite && CurrentTable.FavoriteFields.Count == 0)
                    return false;

                return ShowFavorites;
            }
        }

        public virtual bool SampleValuesExpanded
        {
            get { return mySampleValuesExpanded; }
            set
            {
                if (mySampleValuesExpanded != value)
                {
                    mySampleValuesExpanded = value;
                    OnPropertyChanged("SampleValuesExpanded");
                }
            }
        }

        public virtual ObservableCollection<TableViewModel> Tables
        {
            get
            {
                // The first read calls GetTables and caches the result, including an empty list
                // from a failed load, until ReloadFavorites clears the field.
                return myTables ?? (myTables = new ObservableCollection<TableViewModel>(GetTables()));
            }
        }

        public virtual ObservableCollection<TableViewModel> FavoriteTables
        {
            get
            {
                // A snapshot filtered on IsFavorite when it is created, and it does not track
                // later changes by itself. Table_PropertyChanged nulls it so the next read
                // rebuilds it.
                return myFavoriteTables ?? (myFavoriteTables = new ObservableCollection<TableViewModel>(Tables.Where(table => table.IsFavorite)));
            }
            protected set
            {
                if (myFavoriteTables != value)
                {
                    myFavoriteTables = value;
                    OnPropertyChanged("FavoriteTables");
                }
            }
        }

        #endregion

        #region Protected Properties

        protected DataSourceInfo Info { get; set; }

        protected virtual bool CurrentTableFirstPass { get; set; }

        /// <summary>
        /// Set only after a successful load. Dispose checks it so that it does not load tables just
        /// to dispose them.
        /// </summary>
        protected bool TablesLoaded { get; set; }

        private EventHandler<BusyEventArgs> IsBusyDelegate { get; set; }

        #endregion

        #region Private Fields

        private TableViewModel myCurrentTable;
        private ObservableCollection<TableViewModel> myTables;

        private ObservableCollection<TableViewModel> myFavoriteTables;

        private object myCurrentSchemaObject;

        private bool mySampleValuesExpanded;

        #endregion

        #region Construction

        public SchemaSetViewModel(DataSourceInfo info, string name)
        {
            // Info is required, while name may be null.
            if (info == null)
                throw new ArgumentNullException("info");

            Info = info;

            Name = name;

            CurrentTableFirstPass = true;
            TablesLoaded = false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Drops both caches without raising notifications. The next read of Tables reopens the
        /// data source and builds new table view models.
        /// </summary>
        public virtual void ReloadFavorites()
        {
            myFavoriteTables = null;
            myTables = null;
        }

        #endregion

        #region Protected Methods

        protected virtual List<TableViewModel> GetTables()
        {
            // Busy true is raised before the source is opened. The finally block raises false even
            // if opening or reading fails.
            OnIsBusy(true);

            ITelrirexDataSource ds = null;

            try
            {
                ds = DataSourceManager.Instance.OpenDataSource(Info.Name);

                // Name selects which company's schema is read when the source supports companies.
                if (ds.Info.SupportsCompanies)
                    ds.OpenCompany(Name);


                // Keeps every table when DisplayEmptyTables is set. Otherwise it keeps views and
                // tables whose record count is not 0. An unknown (null) count defaults to 1, so
                // such a table is kept, while a count of 0 on a non-view is dropped.
                var tables = ds.Schema.Tables.Where(table => (bool) Info.DisplayEmptyTables
                    || table.IsView
                    || table.RecordCount.GetValueOrDefault(1) != 0)
                    .OrderBy(table => table.DisplayName)
                    .Select(table => new TableViewModel(table, Info.Name, Name))
                    .ToList();

                tables.ForEach(table =>
                {
                    table.PropertyChanged += Table_PropertyChanged;
                    table.IsBusy += Table_IsBusy;
                });

                TablesLoaded = true;

                return tables;
            }
            catch
            {
                // Any failure yields an empty list and leaves TablesLoaded false.
                return new List<TableViewModel>();
            }
            finally
            {
                // ds stays null if OpenDataSource threw, so there is nothing to close.
                if (ds != null)
                    ds.Close();

                OnIsBusy(false);
            }
        }

        /// <summary>
        /// Prefers the first favorite field when favorites mode is on and the table has any, and
        /// otherwise the first field. A table with no fields keeps its current field.
        /// </summary>
        private void SelectFirstField()
        {
            if (Tables.Count > 0)
            {
                if (ShowFavorites && CurrentTable.FavoriteFields.Count > 0)
                    CurrentTable.CurrentField = CurrentTable.FavoriteFields[0];
                else if (CurrentTable.Fields.Count > 0)
                    CurrentTable.CurrentField = CurrentTable.Fields[0];
            }
        }

        protected void Table_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // NOTE: We need to know if something is Favorited so we can update the Favorites list
            if (e.PropertyName == "IsFavorite")
            {
                // Going through the protected setter both clears the cache and raises
                // FavoriteTables, so bound views read a rebuilt list.
                OnPropertyChanged("Fields");
                // Clear the list so it can be recreated
                FavoriteTables = null;
            }
            // NOTE: We need to know if any fields have been Favorited at the table level
            else if (e.PropertyName == "FavoriteFields")
            {
                OnPropertyChanged("ShowFavoriteFields");
            }
        }

        /// <summary>
        /// Relays a table's busy state with this view model as the sender.
        /// </summary>
        protected virtual void Table_IsBusy(object sender, BusyEventArgs e)
        {
            OnIsBusy(e.IsBusy);
        }

        protected virtual void OnIsBusy(bool isBusy)
        {
            // The handler is copied to a local so that a removal between the null check and the
            // call cannot leave it null.
            var handler = IsBusyDelegate;
            if (handler != null)
                handler(this, new BusyEventArgs(isBusy));
        }

        #endregion

        #region IDisposable Members

        protected bool Disposed { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                // Repeated calls do nothing once Disposed is set. Each table is unsubscribed
                // before being disposed, so it cannot raise events back into this object.
                if (disposing && TablesLoaded)
                {
                    Tables.ForEach(table =>
                    {
                        table.IsBusy -= Table_IsBusy;
                        table.PropertyChanged -= Table_PropertyChanged;
                        table.Dispose();
                        table = null;
                    });
                }

                Disposed = true;
            }
        }
        #endregion
    }
}
