/*
 * Manages the data sources page of a configuration console. It reads data sources from a service
 * client, wraps each in a DataSourceViewModel, and exposes them through a sorted, filtered
 * collection view that shows either shared or personal entries, depending on
 * Display.PersonalDataSources. Create, delete, disable, import and save operations call the
 * service first and then adjust the local ObservableCollection, the view's current item and the
 * shared/personal toggle. Display and the collection view are built lazily over AllDataSources.
 * Display's PropertyChanged handler refreshes the view and picks a new current item whenever the
 * toggle changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using TalbeTia.UI.ViewModels;
using TalbeTia.UI.Views;
using TalbeTia.UI.Windows;
using Telrirex.Configuration.Console.Resources;
using Telrirex.Data.Shared;
using Telrirex.Services.Client;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Configuration.Console.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class DataSourcesManagerViewModel : PageViewModel, IDataErrorInfo
    {
        #region Constructors

        public DataSourcesManagerViewModel(IEnumerable<UserViewModel> allUsers, Func<DataSourceServiceClient> client)
            : base(ConsoleResources.DataSourcesCaption, ConsoleResources.DataSourcesManagerToolTip, ConsoleResources.DataSourcesCaption, ConsoleResources.DataSourcesManagerToolTip)
        {
            // The factory is invoked on every service call below, so each operation asks it for a
            // client instead of keeping one. It is stored as Func<IDataSourceService>, which
            // delegate covariance allows.
            Client = client;
            Users = allUsers;
            AllDataSources = new ObservableCollection<DataSourceViewModel>();
            // When the connection flag is false, the list stays empty and Display keeps its
            // default toggle.
            if (ConfigurationConsoleViewModel.DataSourceServiceConnectionIsValid)
            {
                LoadDataSources();
            }
            // Reading DataSources here creates the filtered view, and its filter creates Display
            // on first use, so CurrentItem is the first visible entry in name order, or null.
            CurrentDataSource = DataSources.CurrentItem as DataSourceViewModel;
        }

        #endregion

        #region Public Methods

        public void Reset(IEnumerable<UserViewModel> allUsers)
        {
            JetLogger.Instance.Log();
            // IsEnabled reads the static connection flag, so it is re-raised in case that flag
            // changed.
            OnPropertyChanged("IsEnabled");
            if (ConfigurationConsoleViewModel.DataSourceServiceConnectionIsValid)
            {
                Users = allUsers;
                LoadDataSources();
                if (AllDataSources.Any())
                {
                    // This cannot miss when the list is non-empty. LoadDataSources sets the toggle
                    // to personal only when no shared source exists, so a source of the displayed
                    // kind always exists. For example, two personal sources and none shared gives
                    // a toggle of true, and the first personal one is chosen in collection order.
                    CurrentDataSource = AllDataSources.First(ds => ds.IsShared == !Display.PersonalDataSources);
                }
                // Clearing both makes the next getter access rebuild the view and create a fresh
                // DisplayViewModel over AllDataSources.
                DataSources = null;
                Display = null;
            }
        }

        public void AddDataSource(string name, DataSourceType type, bool isShared, UserViewModel user = null)
        {
            JetLogger.Instance.Log();
            // Only the empty string is rejected; null or whitespace names are passed on to
            // DataSourceInfo.Create.
            if (name == string.Empty)
            {
                throw new ArgumentException("name cannot be empty.");
            }
            DataSourceInfo info = DataSourceInfo.Create(name, type, isShared);
            DataSourceViewModel dataSource = AddDataSource(info, user);
            if (dataSource != null)
            {
                // The toggle is switched to the new source's kind first, because the filter would
                // otherwise hide it and MoveCurrentTo could not select it.
                Display.PersonalDataSources = !dataSource.IsShared;
                DataSources.MoveCurrentTo(dataSource);
            }
            // Raised even when creation failed, since the call itself does not change the count in
            // that case.
            OnPropertyChanged("HasDataSources");
        }

        public void DeleteDataSource(DataSourceViewModel dataSource)
        {
            JetLogger.Instance.Log();
            if (dataSource == null) throw new ArgumentNullException("dataSource");
            try
            {
                // The service deletion runs first. If it throws, the message is shown and nothing
                // local is changed.
                Client().DeleteDataSourceAsAdmin(dataSource.Id.Value);
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);
                JetMessageBox.Show(string.Format(ConsoleResources.DeleteDataSourceFailedMessage, dataSource.Name, Environment.NewLine, ex.GetErrorMessage()), null, JetDialogIcon.Information, null, null, ConsoleResources.MainWindowTitle);
                return;
            }
            dataSource.PropertyChanged -= DataSource_PropertyChanged;
            // When the deleted source was the last of its kind, the toggle flips to the other kind
            // so the page does not show an empty list while entries of the other kind remain.
            if (dataSource.IsShared && !AllDataSources.Any(ds => ds != dataSource && ds.IsShared))
            {
                Display.PersonalDataSources = true;
            }
            else if (!dataSource.IsShared && !AllDataSources.Any(ds => ds != dataSource && !ds.IsShared))
            {
                Display.PersonalDataSources = false;
            }
            // The current item moves off the doomed entry before removal: to the previous visible
            // entry, or to the first one when it was already first.
            if (!DataSources.MoveCurrentToPrevious())
            {
                DataSources.MoveCurrentToFirst();
            }
            AllDataSources.Remove(dataSource);
            DataSources.Refresh();
            if (!HasDataSources)
            {
                // The EditScopes setter saves or reloads scopes of CurrentDataSource only when one
                // is set, so leaving edit mode on an empty list does no scope work.
                EditScopes = false;
            }
            OnPropertyChanged("HasDataSources");
        }

        public void DisableDataSource(DataSourceViewModel dataSource)
        {
            JetLogger.Instance.Log();
            if (dataSource == null) throw new ArgumentNullException("dataSource");
            // Sending an empty identity collection for this id replaces the source's user list
            // with none.
            Dictionary<long, IdentityCollection> dataSourceUsers = new Dictionary<long, IdentityCollection>();
            dataSourceUsers.Add(dataSource.Id.Value, new IdentityCollection());
            Client().UpdateDataSourceUsersAsAdmin(dataSourceUsers);
            // The reload builds new view model objects, so the old reference is later matched by
            // Id rather than by identity.
            LoadDataSources();
            // This overrides the toggle value LoadDataSources chose, keeping the page on the
            // disabled source's kind.
            Display.PersonalDataSources = !dataSource.IsShared;
            CurrentDataSource = AllDataSources.FirstOrDefault(ds => ds.Id == dataSource.Id);
        }

        public void UpdateDataSources()
        {
            JetLogger.Instance.Log();
            List<DataSourceSettings> allDataSources = new List<DataSourceSettings>();
            foreach (DataSourceViewModel ds in AllDataSources)
            {
                // Validation covers every source before the service call, so the first error
                // aborts the whole save and nothing is sent.
                if (!string.IsNullOrEmpty(ds.Error))
                {
                    throw new BelroTiaException(ds.Error);
                }
                allDataSources.Add(ds.DataSourceInfo.ToSettings(false));
            }
            Client().UpdateDataSourcesAsAdmin(allDataSources.ToArray());
        }

        public void UpdateUserPermissions()
        {
            JetLogger.Instance.Log();
            // One entry per data source. Dictionary.Add throws if two view models share an Id.
            Dictionary<long, IdentityCollection> dataSourceUsers = new Dictionary<long, IdentityCollection>();
            foreach (DataSourceViewModel ds in AllDataSources)
            {
                IdentityCollection users = new IdentityCollection();
                foreach (UserViewModel user in ds.Users)
                {
                    // SecurityLevel and IdentityType are read with .Value, so a user without them
                    // throws InvalidOperationException before anything is sent.
                    users.Add(new Identity(null, user.Domain, user.Name, user.SecurityLevel.Value, user.CanCreateDataSources, user.IdentityType.Value,null,null,null,null,null,null,user.Uuid));
                }
                dataSourceUsers.Add(ds.DataSourceInfo.Id.Value, users);
            }
            Client().UpdateDataSourceUsersAsAdmin(dataSourceUsers);
        }

        public IEnumerable<DataSourceViewModel> GetAllDataSources()
        {
            // Returns the live, unfiltered collection holding both shared and personal sources.
            return AllDataSources;
        }

        public void ImportDataSources(MainWindow mainWindow)
        {
            JetLogger.Instance.Log();
            // The filter string offers XML files first and all files second.
            OpenFileDialog openFileDialog = new OpenFileDialog { Filter = string.Format("{0} (*.xml)|*.xml|{1} (*.*)|*.*", ConsoleResources.DataSourcesCaption, ConsoleResources.AllFilesCaption) };
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            string filePath = openFileDialog.FileName;
            // The file is read once here only for its names, so the user can pick which sources to
            // import. It is parsed again on import.
            string[] dataSourceNames = GetImportNames(filePath);
            // GetImportNames returns null after it has already shown the error, so a failed read
            // just ends the command.
            if (dataSourceNames == null || dataSourceNames.Length <= 0)
            {
                return;
            }
            ImportExportDataSourcesViewModel dataSourcesVm = new ImportExportDataSourcesViewModel(dataSourceNames);
            Window chooser = new ImportExportDataSourcesWindow(dataSourcesVm, true) { Owner = mainWindow };
            if (chooser.ShowDialog() == true)
            {
                LoadDataSourcesFromXmlFile(filePath, dataSourcesVm.SelectedDataSources);
                OnPropertyChanged("HasDataSources");
            }
        }

        #endregion

        #region Event Handlers

        private void DataSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DataSourceViewModel dataSource = sender as DataSourceViewModel;
            // Only IsShared changes matter here, because they decide which half of the filtered
            // view shows the source.
            if (dataSource != null && e.PropertyName == "IsShared")
            {
                JetLogger.Instance.Log(() => "IsShared property changed...");
                // The else-if condition is the exact negation of this one. So the toggle becomes
                // false only when a source turned shared while personal sources were shown, and
                // true in every other case, including a shared source while shared ones are shown.
                if (dataSource.IsShared && Display.PersonalDataSources)
                {
                    Display.PersonalDataSources = false;
                }
                else if (!dataSource.IsShared || !Display.PersonalDataSources)
                {
                    Display.PersonalDataSources = true;
                }
                // Selecting the source after the toggle keeps it current in the view, provided the
                // filter now shows it.
                DataSources.MoveCurrentTo(dataSource);
                Display.Update();
            }
        }

        private void Display_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts to the shared/personal toggle, which several methods set to move between the
            // two halves of the list.
            if (e.PropertyName == "PersonalDataSources")
            {
                JetLogger.Instance.Log(() => "PersonalDataSources property changed...");
                // DataSources is re-raised so bindings re-read the view before the filter is
                // re-run.
                OnPropertyChanged("DataSources");
                DataSources.Refresh();
                // Selects the first source of the newly shown kind in collection order, or null
                // when that kind has none.
                CurrentDataSource = AllDataSources.FirstOrDefault(ds => ds.IsShared == !Display.PersonalDataSources);
            }
        }

        #endregion

        #region Private Properties

        private bool myEditScopes;
        private ICollectionView myDataSourcesView;
        private DataSourceViewModel myCurrentDataSource;

        private DisplayViewModel myDisplay;

        #endregion

        #region Public Properties

        public ICollectionView DataSources
        {
            get
            {
                // The view is created on first read and again after Reset has cleared it.
                if (myDataSourcesView == null)
                {
                    JetLogger.Instance.Log();
                    myDataSourcesView = CollectionViewSource.GetDefaultView(AllDataSources);
                    // Inserting at index 0 makes the name sort take precedence over any sort
                    // descriptions already on the default view.
                    myDataSourcesView.SortDescriptions.Insert(0, new SortDescription("Name", ListSortDirection.Ascending));
                    // Shared sources are visible only when the toggle is false, and personal ones
                    // only when it is true. Items of any other type are hidden.
                    myDataSourcesView.Filter = ds =>
                    {
                        if (ds is DataSourceViewModel dataSource)
                        {
                            return dataSource.IsShared
                                ? !Display.PersonalDataSources
                                : Display.PersonalDataSources;
                        }
                        return false;
                    };
                }
                return myDataSourcesView;
            }
            private set { myDataSourcesView = value; }
        }

        public bool HasDataSources
        {
            // Counts the unfiltered list, so this is true even when the currently shown kind is
            // empty.
            get { return AllDataSources.Any(); }
        }

        public DataSourceViewModel CurrentDataSource
        {
            get { return myCurrentDataSource; }
            set
            {
                // Notifies only on an actual change, which avoids redundant binding updates when
                // handlers reassign the same source.
                if (myCurrentDataSource != value)
                {
                    myCurrentDataSource = value;
                    OnPropertyChanged("CurrentDataSource");
                }
            }
        }

        public bool EditScopes
        {
            get { return myEditScopes; }
            set
            {
                if (myEditScopes != value)
                {
                    // Leaving edit mode saves the current source's scopes, and entering it reloads
                    // them first. With no current source, only the flag changes.
                    if (CurrentDataSource != null)
                    {
                        if (myEditScopes)
                        {
                            CurrentDataSource.SaveScopes();
                        }
                        else
                        {
                            CurrentDataSource.ReloadScopes();
                        }
                    }
                    myEditScopes = value;
                    OnPropertyChanged("EditScopes");
                }
            }
        }

        /// <summary>
        /// Enabled state always follows the static connection flag. Assigned values are ignored.
        /// </summary>
        public override bool IsEnabled { get { return ConfigurationConsoleViewModel.DataSourceServiceConnectionIsValid; } set { } }

        public DisplayViewModel Display
        {
            get
            {
                if (myDisplay == null)
                {
                    // The handler is attached once per created instance, so every toggle change on
                    // this Display drives Display_PropertyChanged.
                    myDisplay = new DisplayViewModel(AllDataSources);
                    myDisplay.PropertyChanged += Display_PropertyChanged;
                }
                return myDisplay;
            }
            private set { myDisplay = value; }
        }

        public override string RibbonTemplateName
        {
            get { return "DataSourcesRibbonTemplate"; }
        }

        /// <summary>
        /// Master list of both kinds. The DataSources view filters and sorts over it without
        /// copying.
        /// </summary>
        private ObservableCollection<DataSourceViewModel> AllDataSources { get; set; }
        private IEnumerable<UserViewModel> Users { get; set; }
        private Func<IDataSourceService> Client { get; set; }

        #endregion

        #region Private Methods

        private DataSourceViewModel AddDataSource(DataSourceInfo info, UserViewModel user = null)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            JetLogger.Instance.Log(() => "Data source name: " + info.Name);

            List<UserViewModel> associatedUser = null;
            if (user != null)
            {
                // The single user, if any, becomes the new view model's local user list.
                associatedUser = new List<UserViewModel>(new[] { user });
            }
            DataSourceViewModel dataSourceVm = DataSourceViewModel.CreateDataSource(info, associatedUser);
            // Scopes are reset to defaults before the settings are sent.
            dataSourceVm.ResetScopesToDefaults(false);

            DataSourceSettings settings = info.ToSettings(false);
            try
            {
                // The source is added locally only after the service returns its Id, so a failed
                // create leaves the list unchanged and the method returns null.
                dataSourceVm.Id = Client().CreateDataSourceAsAdmin(settings);
                AllDataSources.Add(dataSourceVm);
                DataSources.Refresh();
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);
                JetMessageBox.Show(string.Format(ConsoleResources.AddDataSourceFailedMessage, dataSourceVm.Name, Environment.NewLine, ex.Message), null, JetDialogIcon.Information, null, null, ConsoleResources.MainWindowTitle);
                return null;
            }
            // User association is a second service call. Its failure keeps the created source but
            // clears its local users.
            AssociateUser(info, user, dataSourceVm);
            return dataSourceVm;
        }

        private void AssociateUser(DataSourceInfo info, UserViewModel user, DataSourceViewModel dataSource)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            JetLogger.Instance.Log(() => "Data source name: " + info.Name);

            try
            {
                // Nothing is sent when no user was given.
                if (user != null)
                {
                    Identity identity = new Identity(null, user.Domain, user.Name, user.SecurityLevel.Value, user.CanCreateDataSources, user.IdentityType.Value,null,null,null,null,null,null,user.Uuid);
                    Dictionary<long, IdentityCollection> dataSourceUsers = new Dictionary<long, IdentityCollection> { { dataSource.Id.Value, new IdentityCollection(new[] { identity }) } };
                    Client().UpdateDataSourceUsersAsAdmin(dataSourceUsers);
                }
             }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);
                dataSource.Users.Clear();
                JetMessageBox.Show(string.Format(ConsoleResources.DataSourceAssociationFailedMessage, dataSource.Name, Environment.NewLine, ex.GetErrorMessage()), null, JetDialogIcon.Information, null, null, ConsoleResources.MainWindowTitle);
            }
        }

        private void LoadDataSources()
        {
            JetLogger.Instance.Log();
            // The list is cleared so a reload replaces entries instead of appending duplicates.
            if (AllDataSources.Any())
            {
                AllDataSources.Clear();
            }
            try
            {
                foreach (var configPair in Client().ReadDataSourcesAsAdmin())
                {
                    DataSourceSettings settings = configPair.Key;
                    IdentityCollection identities = configPair.Value;
                    // A user matches when its Uuid appears in the user list as a User identity, or
                    // in the group list as a Group identity. The query is deferred and runs
                    // whenever it is enumerated.
                    IEnumerable<UserViewModel> dataSourceUsers = Users.Where(user =>
                            (identities.UserUuids.Contains(user.Uuid) && user.IdentityType.Value == IdentityType.User)
                                || (identities.GroupUuids.Contains(user.Uuid) && user.IdentityType.Value == IdentityType.Group));
                    DataSourceInfo info = DataSourceInfo.Create(settings);
                    DataSourceViewModel dataSourceVm = DataSourceViewModel.CreateDataSource(info, dataSourceUsers);
                    // Only loaded sources get this subscription, which lets IsShared changes move
                    // them between views.
                    dataSourceVm.PropertyChanged += DataSource_PropertyChanged;
                    AllDataSources.Add(dataSourceVm);
                }
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);
                JetMessageBox.Show(ex.GetErrorMessage(), null, JetDialogIcon.Information, null, null, ConsoleResources.MainWindowTitle);
            }
            finally
            {
                // The toggle is set even when reading failed: personal when no shared source
                // exists, shared otherwise.
                Display.PersonalDataSources = !AllDataSources.Any(ds=>ds.IsShared);
            }
        }
        
        private void LoadDataSourcesFromXmlFile(string fileName, IEnumerable<string> dataSourceNames)
        {
            JetLogger.Instance.Log(() => "File name: " + fileName);

            try
            {
                // The builder starts with a newline, and each imported name adds another line
                // below it.
                StringBuilder dsNames = new StringBuilder(Environment.NewLine);
                using (new WpfWaitCursor())
                {
                    // Only entries chosen in the dialog are imported, and null entries from the
                    // file are skipped.
                    foreach (DataSourceInfo info in new DataSourceSettingsFileSerializer(fileName).LoadDataSources().Where(info => info != null && dataSourceNames.Contains(info.Name)))
                    {
                        // Every imported source is forced to shared, which is why the toggle
                        // switches to shared below.
                        info.IsShared = true;
                        if (AddDataSource(info) != null)
                        {
                            dsNames.Append(Environment.NewLine + info.Name);
                        }
                    }
                    Display.PersonalDataSources = false;
                    // Last picks the most recently added source whose name is the first selected
                    // name, so a newer import wins over an older entry with the same name. If no
                    // such source exists, this throws, the catch shows the error, and the success
                    // message is skipped.
                    CurrentDataSource = AllDataSources.Last(ds => ds.Name == dataSourceNames.First());
                }
                
                // Because of the leading newline, this is true only when at least one name was
                // appended.
                if (!string.IsNullOrWhiteSpace(dsNames.ToString()))
                {
                    JetMessageBox.Show(string.Format(ConsoleResources.DataSourcesSuccessfullyImportedMessage, dsNames.ToString()), null, JetDialogIcon.None, null, null, ConsoleResources.MainWindowTitle);
                }
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);
                JetMessageBox.Show(ex.GetErrorMessage(), null, JetDialogIcon.Information, null, null, ConsoleResources.MainWindowTitle);
            }
        }

        private string[] GetImportNames(string path)
        {
            JetLogger.Instance.Log(() => "Path: " + path);
            try
            {
                // Returns every name in the file, including duplicates, in file order.
                return new DataSourceSettingsFileSerializer(path).LoadDataSources().Select(dataSource => dataSource.Name).ToArray();
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);
                JetMessageBox.Show(ex.GetErrorMessage(), null, JetDialogIcon.Information, null, null, ConsoleResources.MainWindowTitle);
            }
            return null;
        }

        #endregion

        #region IDataErrorInfo

        public string Error
        {
            // Validation is delegated to the current source. With none selected, there is no
            // error.
            get { return CurrentDataSource == null ? string.Empty : CurrentDataSource.Error; }
        }

        public string this[string propertyName]
        {
            // The per-property error comes from the current source, or is empty when none is
            // selected.
            get { return CurrentDataSource == null ? string.Empty : CurrentDataSource[propertyName]; }
        }

        #endregion
    }
}
