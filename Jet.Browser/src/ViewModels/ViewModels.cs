/*
 * View models for a data browser that expose a data source's companies (schema sets), each table's
 * fields, and each field's distinct values, all loaded lazily on first read. DataSourceViewModel
 * fills its company list from DataSourceManager, tracks the current schema set, and writes
 * favorite tables either to a settings service or to a local XML file. TableViewModel builds
 * FieldViewModels from an opened data source, keeps a favorites subset, and starts drilldowns;
 * FieldViewModel runs a lookup query for its values. Busy notifications bubble upward: each
 * company and field raises IsBusy and its owner re-raises it as its own. Loaders open the data
 * source they need and close it in a finally block.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Microsoft.Win32;

using Telrirex;
using Telrirex.Data;
using Telrirex.Drilldown;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

using Telrirex.Services.Shared.Models;
using Telrirex.Services.Client.Clients;

using Telrirex.Analytics;
using Telrirex.Excel;

using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Cubes;

namespace Telrirex.Browser.ViewModels
{
    #region DataSourceViewModel

    /// <summary>
    /// Wraps a DataSourceInfo for binding, holding its loaded schema sets in Companies and the
    /// selected one in CurrentSchemaSet.
    /// </summary>
    internal class DataSourceViewModel : ViewModelBase, IDisposable
    {
        #region Fields

        protected DataSourceInfo Info { get; private set; }

        /// <summary>
        /// Backing list for SchemaSets; DefaultSchemaSet may add to it before SchemaSets loads it.
        /// </summary>
        protected ObservableCollection<SchemaSetViewModel> Companies { get; set; }
        /// <summary>
        /// Set once SchemaSets has attempted loading; Dispose reads it to decide whether to dispose
        /// the schema sets.
        /// </summary>
        protected bool CompaniesLoaded { get; set; }

        /// <summary>
        /// Holds the IsBusy subscribers behind the custom add and remove accessors below.
        /// </summary>
        private EventHandler<BusyEventArgs> IsBusyDelegate { get; set; }

        private bool Disposed { get; set; }

        /// <summary>
        /// Cache for DefaultSchemaSet, filled the first time a company-capable source asks for it.
        /// </summary>
        private SchemaSetViewModel myDefaultSchemaSet;
        private SchemaSetViewModel myCurrentSchemaSet;

        #endregion

        #region Events

        /// <summary>
        /// Adds a handler only if an equal delegate (same method and target) is not already
        /// subscribed, so subscribing twice still fires once. Removes only a handler that is
        /// present.
        /// </summary>
        public event EventHandler<BusyEventArgs> IsBusy
        {
            add
            {
                if (IsBusyDelegate == null ||
                    IsBusyDelegate.GetInvocationList().Contains(value) == false)
                {
                    IsBusyDelegate += value;
                }
            }
            remove
            {
                if (IsBusyDelegate != null &&
                    IsBusyDelegate.GetInvocationList().Contains(value))
                {
                    IsBusyDelegate -= value;
                }
            }
        }

        #endregion

        #region Properties

        public string Name
        {
            get
            {
                return Info.Name;
            }
        }

        public bool SupportsCompanies
        {
            get
            {
                return Info.SupportsCompanies;
            }
        }

        public virtual bool SupportsDetails
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// For company-capable sources, looks up Info.DefaultCompany by name in Companies,
        /// creating, subscribing and adding a schema set if none matches, and caches the result.
        /// Otherwise it returns the first entry of SchemaSets, which triggers company loading. Busy
        /// is raised around the lookup.
        /// </summary>
        protected virtual SchemaSetViewModel DefaultSchemaSet
        {
            get
            {
                OnIsBusy(true);

                try
                {
                    if (Info.SupportsCompanies)
                    {
                        if (myDefaultSchemaSet == null)
                        {
                            myDefaultSchemaSet = Companies.FirstOrDefault(schemaSet => schemaSet.Name == Info.DefaultCompany);

                            if (myDefaultSchemaSet == null)
                            {
                                myDefaultSchemaSet = new SchemaSetViewModel(Info, Info.DefaultCompany);

                                myDefaultSchemaSet.IsBusy += Company_IsBusy;

                                Companies.Add(myDefaultSchemaSet);
                            }
                        }

                        return myDefaultSchemaSet;
                    }
                    else return SchemaSets[0];
                }
                finally { OnIsBusy(false); }
            }
        }

        public virtual SchemaSetViewModel CurrentSchemaSet
        {
            get
            {
                // The fallback is stored straight into the field, so the setter's save,
                // subscription and ReloadFavorites are not run here.
                return myCurrentSchemaSet ?? (myCurrentSchemaSet = DefaultSchemaSet);
            }
            set
            {
                // Saves the data source's favorite tables before the new schema set reloads its
                // own, so pending changes are written out first. A null value skips both steps but
                // still raises the notification.
                if (value != myCurrentSchemaSet)
                {
                    myCurrentSchemaSet = value;

                    if (myCurrentSchemaSet != null)
                    {
                        SaveFavorites();

                        myCurrentSchemaSet.IsBusy += Company_IsBusy;
                        myCurrentSchemaSet.ReloadFavorites();
                    }

                    OnPropertyChanged("CurrentSchemaSet");
                }
            }
        }

        public ObservableCollection<SchemaSetViewModel> SchemaSets
        {
            get
            {
                // Loads once. Entries are merged by name, so a default schema set that
                // DefaultSchemaSet already added is kept and not duplicated. Example: Companies
                // holds "A", GetCompanies returns A and B, and only B is added. When
                // LastOpenFailed is true nothing is fetched, yet CompaniesLoaded is still set, so
                // no retry happens while it stays true.
                if (!CompaniesLoaded)
                {
                    if (!LastOpenFailed)
                    {
                        GetCompanies().ToList().ForEach(company =>
                        {
                            var companyEqualityEvaluator = new EqualityEvaluator<SchemaSetViewModel>((company1, company2) => company1.Name == company2.Name);

                            if (!Companies.Contains(company, companyEqualityEvaluator))
                            {
                                Companies.Add(company);
                            }
                        });
                   }

                    CompaniesLoaded = true;

                    OnPropertyChanged("SchemaSets");
                }

                return Companies;
            }
        }

        /// <summary>
        /// The getter reports SupportsDetails; the setter only updates myDetailsVisible and raises
        /// the notification.
        /// </summary>
        public virtual bool DetailsVisible
        {
            get
            {
                return SupportsDetails;
            }
            set
            {
                if (myDetailsVisible != value)
                {
                    myDetailsVisible = value;
                    OnPropertyChanged("DetailsVisible");
                }
            }
        }

        private bool myDetailsVisible;

        public virtual GartaDex.DataSourceType Type
        {
            get
            {
                return Info.Type;
            }
        }

        /// <summary>
        /// When true, SchemaSets skips GetCompanies and leaves Companies as it is.
        /// </summary>
        public bool LastOpenFailed { get; set; }

        #endregion

        #region Constructors

        public DataSourceViewModel(DataSourceInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            Info = info;
            Companies = new ObservableCollection<SchemaSetViewModel>();

            // Assigns through the setter, so SaveFavorites and ReloadFavorites run during
            // construction. Because DefaultSchemaSet is virtual, a subclass override runs here
            // before the subclass constructor body.
            CurrentSchemaSet = DefaultSchemaSet;
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// NAV and Business Central are checked before the cube type, so such a source gets the Nav
        /// view model whatever its Type. Each cast requires the info object to be of the matching
        /// subtype.
        /// </summary>
        public static DataSourceViewModel Create(DataSourceInfo dataSourceInfo)
        {
            if (dataSourceInfo.IsNavDataSource ||
                dataSourceInfo.IsBusinessCentralDataSource)
            {
                return new Telrirex.Browser.ViewModels.Nav.NavDataSourceViewModel((Telrirex.Data.Shared.Nav.NavDataSourceInfoBase)dataSourceInfo);
            }
            else if (dataSourceInfo.Type == GartaDex.DataSourceType.Cube)
            {
                return new Telrirex.Browser.ViewModels.Cubes.CubeDataSourceViewModel((CubeDataSourceInfo)dataSourceInfo);
            }
            else return new DataSourceViewModel(dataSourceInfo);
        }

        #endregion

        #region Favorite Utility Methods

        /// <summary>
        /// Writes only when DataSourceManager already has this source open; otherwise nothing is
        /// saved. UseCentralizedMetadata selects the settings service over the local file.
        /// </summary>
        public void SaveFavorites()
        {
            OnIsBusy(true);

            try
            {
                if (IsOpen())
                {
                    if (Info.UseCentralizedMetadata)
                    {
                        SaveCentralizedFavorites();
                    }
                    else SaveLocalFavorites();
                }
            }
            finally { OnIsBusy(false); }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Only asks DataSourceManager whether the source is already open; it does not open it.
        /// </summary>
        protected bool IsOpen()
        {
            return DataSourceManager.Instance.TryFindDataSource(Info, out IJetDataSource dataSource);
        }

        /// <summary>
        /// Opens the source by name, wraps each returned company in a subscribed
        /// SchemaSetViewModel, and closes the source in finally. A source without companies yields
        /// one schema set named after the data source. Any exception yields an empty array.
        /// </summary>
        protected virtual IEnumerable<SchemaSetViewModel> GetCompanies()
        {
            OnIsBusy(true);

            IJetDataSource dataSource = null;

            try
            {
                if (Info.SupportsCompanies)
                {
                    dataSource = DataSourceManager.Instance.OpenDataSource(Info.Name);

                    #region Companies

                    // ToList runs the query now, because the finally block closes the data source
                    // before a deferred query could be enumerated.
                    var companies = (from company
                                     in dataSource.GetCompanies()
                                     select new SchemaSetViewModel(Info, company)).ToList();

                    companies.ForEach(company =>
                    {
                        company.IsBusy += Company_IsBusy;
                    });

                    return companies;

                    #endregion
                }
                else
                {
                    var company = new SchemaSetViewModel(Info, Info.Name);
                    company.IsBusy += Company_IsBusy;

                    return new SchemaSetViewModel[] { company };
                }
            }
            catch { return new SchemaSetViewModel[0]; }
            finally
            {
                if (dataSource != null)
                {
                    dataSource.Close();
                }

                OnIsBusy(false);
            }
        }

        /// <summary>
        /// Serialises the favorite tables to XML in memory, reads the bytes back as a string and
        /// sends it to UpdateFavorites under Info.Id. When Info.Id is null, nothing is sent.
        /// </summary>
        private void SaveCentralizedFavorites()
        {
            OnIsBusy(true);

            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    using (var xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
                    {
                        Info.FavoriteTables.Write(xmlTextWriter);
                        // Flush pushes the buffered XML into the stream, and the rewind lets the
                        // reader start at the first byte instead of the end.
                        xmlTextWriter.Flush();

                        memoryStream.Position = 0;

                        using (var dataSourceServiceClient = TalbeTia.TelrirexSettingsServiceClientProvider.Instance.GetDataSourceServiceClient())
                        {
                            using (StreamReader streamReader = new StreamReader(memoryStream))
                            {
                                if (Info.Id != null)
                                {
                                    dataSourceServiceClient.UpdateFavorites(Info.Id.Value, streamReader.ReadToEnd());
                                }
                            }
                        }
                    }
                }
            }
            finally { OnIsBusy(false); }
        }

        /// <summary>
        /// Tries the configured favorites file up to ten times, sleeping 100 ms after each failure
        /// (about one second in total). If every try fails, it writes once to a unique file name
        /// derived from the path and once more to the path itself, and this time any failure
        /// propagates.
        /// </summary>
        private void SaveLocalFavorites()
        {
            #region Validate Path

            // A path that does not name an existing file is cleared before any write attempt.
            if (!File.Exists(Info.FavoriteTablesPath))
            {
                Info.FavoriteTablesPath = string.Empty;
            }

            #endregion

            #region First try to save in selected path

            var success = false;

            for (var i = 0; i < 10; i++)
            {
                success = TrySaveFavorites(Info.FavoriteTablesPath, false);

                if (success)
                {
                    break;
                }
                else Thread.Sleep(100);
            }

            #endregion

            #region Force the save

            if (!success)
            {
                var uniqueFileName = FileUtility.GetUniqueFileName(Info.FavoriteTablesPath);

                TrySaveFavorites(uniqueFileName, true);
                TrySaveFavorites(Info.FavoriteTablesPath, true);
            }

            #endregion
        }

        /// <summary>
        /// FileMode.Create creates or truncates the file, and FileShare.Read lets other readers
        /// open it during the write. The writer is flushed rather than disposed, so the Flush is
        /// what gets the XML into the file before the stream closes. On failure it returns false,
        /// or rethrows with the original stack when throwException is set.
        /// </summary>
        private bool TrySaveFavorites(string path, bool throwException)
        {
            OnIsBusy(true);

            try
            {
                using (Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    var xmlTextWriter = new XmlTextWriter(stream, Encoding.UTF8);
                    Info.FavoriteTables.Write(xmlTextWriter);
                    xmlTextWriter.Flush();
                }

                return true;
            }
            catch
            {
                if (throwException)
                {
                    throw;
                }
                else return false;
            }
            finally { OnIsBusy(false); }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Re-raises a schema set's busy state as this data source's own.
        /// </summary>
        protected virtual void Company_IsBusy(object sender, BusyEventArgs e)
        {
            OnIsBusy(e.IsBusy);
        }

        #endregion

        #region Event Dispatchers

        /// <summary>
        /// Raises each flag as it comes, with no counting, so nested work such as DefaultSchemaSet
        /// reading SchemaSets produces true, true, false, false.
        /// </summary>
        protected virtual void OnIsBusy(bool isBusy)
        {
            if (IsBusyDelegate != null)
            {
                IsBusyDelegate(this, new BusyEventArgs(isBusy));
            }
        }

        #endregion

        #region Object Members

        /// <summary>
        /// Two view models are equal only when they have the same runtime type and the same Name. A
        /// Nav view model and a base view model with the same name are therefore unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null ||
                GetType() != obj.GetType())
            {
                return false;
            }

            var other = (DataSourceViewModel)obj;

            return Name == other.Name;
        }

        public override int GetHashCode()
        {
            // Hashes Name, which matches what Equals compares.
            return Name.GetHashCode();
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Disposed flag makes repeated calls no-ops. Schema sets are unsubscribed and disposed
        /// only if SchemaSets has loaded them.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    if (CompaniesLoaded)
                    {
                        Companies.ForEach(company =>
                        {
                            company.IsBusy -= Company_IsBusy;

                            company.Dispose();
                        });
                    }
                }

                Disposed = true;
            }
        }

        #endregion
    }

    #endregion

    #region FieldViewModel

    /// <summary>
    /// Wraps one FieldInfo together with the data source, company and table names that GetValues
    /// needs to run a lookup query for the field's values.
    /// </summary>
    internal class FieldViewModel : ViewModelBase, IDisposable
    {
        #region Fields

        public string DataSourceName { get; private set; }
        public string CompanyName { get; private set; }
        public string TableName { get; private set; }
        public string TableDropCaption { get; private set; }

        protected FieldInfo Field { get; set; }

        /// <summary>
        /// Set by GetValues after a successful build; Dispose checks it so that it does not trigger
        /// a query just to clear the values.
        /// </summary>
        protected bool ValuesLoaded { get; set; }

        private bool myValuesDisplayed;
        private ObservableCollection<ValueViewModel> myValues;

        private EventHandler<BusyEventArgs> IsBusyDelegate { get; set; }

        #endregion

        #region Events

        public event EventHandler<BusyEventArgs> IsBusy
        {
            add
            {
                if (IsBusyDelegate == null ||
                    IsBusyDelegate.GetInvocationList().Contains(value) == false)
                {
                    IsBusyDelegate += value;
                }
            }
            remove
            {
                if (IsBusyDelegate != null &&
                    IsBusyDelegate.GetInvocationList().Contains(value))
                {
                    IsBusyDelegate -= value;
                }
            }
        }

        #endregion

        #region Properties

        public string Name
        {
            get
            {
                return Field.Name;
            }
        }

        public virtual string DisplayName
        {
            get
            {
                return Field.DisplayName;
            }
        }

        /// <summary>
        /// Writes through to the FieldInfo. TableViewModel listens for "IsFavorite" from this view
        /// model to update its favorites.
        /// </summary>
        public virtual bool IsFavorite
        {
            get
            {
                return Field.IsFavorite;
            }
            set
            {
                if (IsFavorite != value)
                {
                    Field.IsFavorite = value;
                    OnPropertyChanged("IsFavorite");
                }
            }
        }

        public bool IsNumeric { get; private set; }

        /// <summary>
        /// Also raises "Values" so bound views re-read it, and that read loads the values on first
        /// use.
        /// </summary>
        public bool ValuesDisplayed
        {
            get
            {
                return myValuesDisplayed;
            }
            set
            {
                if (myValuesDisplayed != value)
                {
                    myValuesDisplayed = value;
                    OnPropertyChanged("ValuesDisplayed");
                    OnPropertyChanged("Values");
                }
            }
        }

        public string DropCaption
        {
            get
            {
                return Field.ToString();
            }
        }

        /// <summary>
        /// The first read runs GetValues synchronously and caches the result; later reads return
        /// the same collection.
        /// </summary>
        public ObservableCollection<ValueViewModel> Values
        {
            get
            {
                if (myValues == null)
                {
                    myValues = GetValues();
                    OnPropertyChanged("Values");
                }

                return myValues;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// isNumeric is supplied by the caller, which TableViewModel.GetFields takes from the data
        /// source schema.
        /// </summary>
        public FieldViewModel(string dataSourceName, string companyName, string tableName, string tableDropCaption, FieldInfo field, bool isNumeric)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            Field = field;

            DataSourceName = dataSourceName;
            CompanyName = companyName;
            TableName = tableName;
            TableDropCaption = tableDropCaption;

            // Forwards the FieldInfo's own notifications under the same property names.
            Field.PropertyChanged += Field_PropertyChanged;

            ValuesLoaded = false;

            IsNumeric = isNumeric;
        }

        #endregion

        #region Event Dispatchers

        protected virtual void OnIsBusy(bool isBusy)
        {
            if (IsBusyDelegate != null)
            {
                IsBusyDelegate(this, new BusyEventArgs(isBusy));
            }
        }

        #endregion

        #region Event Handlers

        protected void Field_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Opens the source by name and, if it has companies, opens CompanyName. It then runs a
        /// lookup query on TableName and this field, using limits from JetSettings with SmartLookup
        /// on, and turns each result row into a ValueViewModel. The source is closed in the inner
        /// finally, and busy is cleared in the outer one.
        /// </summary>
        protected virtual ObservableCollection<ValueViewModel> GetValues()
        {
            OnIsBusy(true);

            try
            {
                IJetDataSource dataSource = DataSourceManager.Instance.OpenDataSource(DataSourceName);

                try
                {
                    #region Options

                    if (dataSource.Info.SupportsCompanies)
                    {
                        dataSource.OpenCompany(CompanyName);
                    }

                    var queryInfo = new QueryInfo(Telrirex.Data.Shared.QueryTypes.Lookup,
                        TableName,
                        Name);

                    queryInfo.Limit = TalbeTia.JetSettings.Instance.LookupValueLimit;
                    queryInfo.ScanLimit = TalbeTia.JetSettings.Instance.LookupScanLimit;
                    queryInfo.SmartLookup = true;

                    #endregion

                    #region Try execute query

                    // Starts as an empty 0×0 array. When the query throws BelroTiaException, the
                    // loop below adds nothing and an empty collection is returned.
                    object[,] data = new object[0, 0];

                    try
                    { data = dataSource.ExecuteQuery((IQuery)queryInfo) as object[,]; }
                    catch (BelroTiaException)
                    { dataSource.Close(); }

                    #endregion

                    #region Process data

                    var valueViewModels = new List<ValueViewModel>();

                    // Only the first column of each row is used. Example: a 3×1 result gives three
                    // values.
                    for (var i = 0; i < data.GetLength(0); i++)
                    {
                        var valueViewModel = new ValueViewModel(data[i, 0], DataSourceName, CompanyName, TableName, Name, true);

                        valueViewModels.Add(valueViewModel);
                    }

                    #endregion

                    #region Build and return collection

                    ValuesLoaded = true;

                    return new ObservableCollection<ValueViewModel>(valueViewModels);

                    #endregion
                }
                finally { dataSource.Close(); }
            }
            finally { OnIsBusy(false); }
        }

        #endregion

        #region IDisposable

        protected bool Disposed { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears Values only when ValuesLoaded is set, because reading Values otherwise would run
        /// the lookup query. It then unhooks and releases the FieldInfo.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    #region Cleanup

                    if (ValuesLoaded)
                    {
                        Values.Clear();
                    }

                    Field.PropertyChanged -= Field_PropertyChanged;

                    Field = null;

                    #endregion
                }

                Disposed = true;
            }
        }

        #endregion
    }

    #endregion

    #region TableViewModel

    /// <summary>
    /// Wraps one TableInfo, loading its fields on first read, deriving the favorite subset,
    /// relaying busy state from its fields, and offering a drilldown command.
    /// </summary>
    internal class TableViewModel : ViewModelBase, IDisposable
    {
        #region Fields

        public string DataSourceName { get; private set; }
        public string CompanyName { get; private set; }

        protected Telrirex.Data.TableInfo Table { get; set; }

        private ObservableCollection<FieldViewModel> myFields;
        private ObservableCollection<FieldViewModel> myFavoriteFields;
        private DrilldownCommand myDrilldownCommand;
        private FieldViewModel myCurrentField;
        /// <summary>
        /// Cache for the DataSource property, looked up by DataSourceName.
        /// </summary>
        private DataSourceInfo myDataSource;

        private EventHandler<BusyEventArgs> IsBusyDelegate { get; set; }

        #endregion

        #region Events

        public event EventHandler<BusyEventArgs> IsBusy
        {
            add
            {
                if (IsBusyDelegate == null ||
                    IsBusyDelegate.GetInvocationList().Contains(value) == false)
                {
                    IsBusyDelegate += value;
                }
            }
            remove
            {
                if (IsBusyDelegate != null &&
                    IsBusyDelegate.GetInvocationList().Contains(value))
                {
                    IsBusyDelegate -= value;
                }
            }
        }

        #endregion

        #region Properties

        public string Name
        {
            get
            {
                return Table.Name;
            }
        }

        public string DisplayName
        {
            get
            {
                return Table.DisplayName;
            }
        }

        public bool IsFavorite
        {
            get
            {
                return Table.IsFavorite;
            }
            set
            {
                if (IsFavorite != value)
                {
                    Table.IsFavorite = value;
                    OnPropertyChanged("IsFavorite");
                }
            }
        }

        public string DropCaption
        {
            get
            {
                return Table.ToString();
            }
        }

        /// <summary>
        /// Built once from GetFields on first read.
        /// </summary>
        public virtual ObservableCollection<FieldViewModel> Fields
        {
            get
            {
                return myFields ?? (myFields = new ObservableCollection<FieldViewModel>(GetFields()));
            }
        }

        /// <summary>
        /// Filtered from Fields by IsFavorite and cached. Field_PropertyChanged sets it to null,
        /// and the resulting notification makes bound views read it again, which rebuilds it.
        /// Example: marking field X as a favorite resets the cache, and the next read returns a
        /// collection that includes X.
        /// </summary>
        public virtual ObservableCollection<FieldViewModel> FavoriteFields
        {
            get
            {
                if (myFavoriteFields == null)
                {
                    myFavoriteFields = new ObservableCollection<FieldViewModel>(
                        from @field in Fields
                        where @field.IsFavorite
                        select @field);
                }

                return myFavoriteFields;
            }
            protected set
            {
                myFavoriteFields = value;
                OnPropertyChanged("FavoriteFields");
            }
        }

        /// <summary>
        /// Created once, bound to the private Drilldown method.
        /// </summary>
        public virtual DrilldownCommand DrilldownCommand
        {
            get
            {
                return myDrilldownCommand ?? (myDrilldownCommand = new DrilldownCommand(Drilldown));
            }
        }

        public string DrilldownHotKey
        {
            get
            {
                return StringResources.BrowserDrillDownHotKeyCaption;
            }
        }

        public string DrilldownInputGestureText
        {
            get
            {
                return StringResources.DrilldownInputGestureCaption;
            }
        }

        public string DrilldownCaption
        {
            get
            {
                // Swaps the resource's '&' access-key markers for '_', the access-key marker WPF
                // uses.
                return StringResources.DrilldownMenuCaption.Replace('&', '_');
            }
        }

        /// <summary>
        /// Moves the IsBusy subscription from the previous field to the new one, so busy state from
        /// the selected field reaches this table.
        /// </summary>
        public virtual FieldViewModel CurrentField
        {
            get
            {
                return myCurrentField;
            }
            set
            {
                if (myCurrentField != value)
                {
                    if (myCurrentField != null)
                    {
                        myCurrentField.IsBusy -= Field_IsBusy;
                    }

                    myCurrentField = value;

                    if (myCurrentField != null)
                    {
                        myCurrentField.IsBusy += Field_IsBusy;
                    }

                    OnPropertyChanged("CurrentField");
                }
            }
        }

        protected bool FieldsLoaded { get; set; }

        /// <summary>
        /// Looked up by name in JetDataSourceSettings.DataSources on first use, then cached.
        /// </summary>
        private DataSourceInfo DataSource
        {
            get
            {
                return myDataSource ?? (myDataSource = JetDataSourceSettings.DataSources[DataSourceName]);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// A null table is rejected. The table's property notifications are forwarded from here on.
        /// </summary>
        public TableViewModel(Telrirex.Data.TableInfo table, string dataSourceName, string companyName)
        {
            if (table == null)
            {
                throw new ArgumentException("table");
            }

            Table = table;
            DataSourceName = dataSourceName;
            CompanyName = companyName;

            Table.PropertyChanged += Table_PropertyChanged;

            FieldsLoaded = false;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Starts a drilldown on this table through DrilldownManager. CompanyName is passed only
        /// when the source supports companies, and null otherwise.
        /// </summary>
        private void Drilldown()
        {
            OnIsBusy(true);

            try
            {
                var queryInfo = new QueryInfo(Telrirex.Data.Shared.QueryTypes.Drilldown, Table.Name);

                if (DataSource.SupportsCompanies)
                {
                    DrilldownManager.Instance.Drilldown(queryInfo, DataSourceName, CompanyName);
                }
                else DrilldownManager.Instance.Drilldown(queryInfo, DataSourceName, null);
            }
            finally { OnIsBusy(false); }
        }

        /// <summary>
        /// Opens the source so the schema can tell which fields are numeric, and builds view models
        /// ordered by display name. Each one is subscribed for favorite changes and busy state.
        /// ToList runs before the finally closes the source.
        /// </summary>
        protected virtual List<FieldViewModel> GetFields()
        {
            OnIsBusy(true);

            IJetDataSource dataSource = null;

            try
            {
                dataSource = DataSourceManager.Instance.OpenDataSource(DataSourceName);

                var fieldViewModels = Table.Fields.OrderBy(field => field.DisplayName).Select(field =>
                    new FieldViewModel(
                        DataSourceName,
                        CompanyName,
                        Name,
                        DropCaption,
                        field,
                        dataSource.Schema.FieldIsNumeric(field))).ToList();

                fieldViewModels.ForEach(field =>
                {
                    field.PropertyChanged += Field_PropertyChanged;
                    field.IsBusy += Field_IsBusy;
                });

                FieldsLoaded = true;

                return fieldViewModels;
            }
            finally
            {
                if (dataSource != null)
                {
                    dataSource.Close();
                }

                OnIsBusy(false);
            }
        }

        #endregion

        #region Event Dispatchers

        /// <summary>
        /// Raises each busy flag to subscribers as it arrives, with this table as the sender.
        /// </summary>
        protected void OnIsBusy(bool isBusy)
        {
            if (IsBusyDelegate != null)
            {
                IsBusyDelegate(this, new BusyEventArgs(isBusy));
            }
        }

        #endregion


        #region Event Handlers

        /// <summary>
        /// Re-raises TableInfo changes under the same names, so a change to the table's IsFavorite
        /// reaches bindings on this view model.
        /// </summary>
        protected void Table_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Marking a field as a favorite also marks the table as one, while unmarking it leaves the
        /// table flag unchanged. It then raises "Fields" and resets FavoriteFields so the subset is
        /// rebuilt on next read.
        /// </summary>
        protected virtual void Field_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var field = (FieldViewModel)sender;

            if (e.PropertyName == "IsFavorite")
            {
                if (field.IsFavorite)
                {
                    Table.IsFavorite = true;
                }

                OnPropertyChanged("Fields");

                FavoriteFields = null;
            }
        }

        /// <summary>
        /// Re-raises a field's busy state as this table's own.
        /// </summary>
        protected virtual void Field_IsBusy(object sender, BusyEventArgs e)
        {
            OnIsBusy(e.IsBusy);
        }

        #endregion


        #region IDisposable

        protected bool Disposed { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Fields are touched only when FieldsLoaded is set, since reading Fields otherwise would
        /// open the data source to build them. Each field is unsubscribed and disposed before the
        /// table is unhooked.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    #region Cleanup
                    if (FieldsLoaded)
                    {
                        Fields.ForEach(field =>
                        {
                            field.IsBusy -= Field_IsBusy;
                            field.PropertyChanged -= Field_PropertyChanged;
                            field.Dispose();
                            field = null;
                        });
                    }

                    Table.PropertyChanged -= Table_PropertyChanged;

                    Table = null;

                    #endregion
                }

                Disposed = true;
            }
        }

        #endregion
    }

    #endregion
}
