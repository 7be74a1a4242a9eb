/*
 * Holds the state of a publish dialog: a report name and description with character checks, a
 * server folder tree, a data source and, where the source supports it, a company. The constructor
 * fills the name and the data source list, and when a service client provider is given it reads
 * the server folders and preselects the report's current folder. Setters raise CanPublish changes
 * so the publish button follows validation, and IDataErrorInfo reports name errors to bindings.
 * Publish reads the workbook either from an https location through a graph client or from a local
 * file. It confirms credentials and name conflicts through dialogs, uploads the bytes, and returns
 * false on cancel or error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Telrirex.Data.Shared;
using Telrirex.Framework.Views;
using Telrirex.Services.Client;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Client.ServiceClientProviders;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Telemetry.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Telrirex.Framework.ViewModels
{
    [Obfuscation(Exclude = true)]
    class PublishViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Matches "&amp;#", backslash, slash, &lt;, &gt;, double quote, colon, asterisk, question
        /// mark or pipe anywhere in the name. For example, "Q1/Q2" matches on the slash, while
        /// "Sales &amp; Costs" does not, because only the pair "&amp;#" is rejected.
        /// </summary>
        private const string InvalidNimbusReportNamePattern = "(&#|\\\\|/|<|>|\"|\\:|\\*|\\?|\\|)";
        /// <summary>
        /// Descriptions allow more than names: only "&amp;#", &lt; and &gt; are rejected, so
        /// "Costs/Units: 5" passes.
        /// </summary>
        private const string InvalidNimbusReportDescriptionPattern = "(&#|<|>)";
        /// <summary>
        /// Publish compares WorkbookPath against this prefix with StartsWith, case-sensitively, to
        /// choose the remote-workbook branch.
        /// </summary>
        protected const string httpsPrefix = "https://";
        private string myReportName;
        private string myReportDescription;
        private ObservableCollection<RootFolderViewModel> myFolders;
        private RootFolderViewModel myRootFolder;
        private ObservableCollection<string> myDataSourceNames;
        private string myDataSourceName;
        private ObservableCollection<string> myCompanies;
        private string myCompany;
        private bool mySupportsCompanies;
        private bool myHasValidationErrors;


        public string ReportName
        {
            get { return myReportName; }

            set
            {
                if (myReportName != value)
                {
                    myReportName = value;
                    OnPropertyChanged("ReportName");
                    // The name is checked again on every change, and the flag feeds both the
                    // indexer's message and CanPublish.
                    IsReportNameInputInvalid = Regex.IsMatch(myReportName, InvalidNimbusReportNamePattern);
                    OnPropertyChanged(nameof(CanPublish));
                }
            }
        }

        public string ReportDescription
        {
            get { return myReportDescription; }
            set
            {
                if (myReportDescription != value)
                {
                    // A null description becomes empty, so the regex below always receives a
                    // string.
                    myReportDescription = value ?? string.Empty;
                    OnPropertyChanged(nameof(ReportDescription));
                    IsDescriptionInputInvalid = Regex.IsMatch(myReportDescription, InvalidNimbusReportDescriptionPattern);
                    OnPropertyChanged(nameof(CanPublish));
                }
            }
        }

        public bool CanPublish
        {
            get 
            {
                // All five conditions must hold: no name error from the indexer, a non-blank data
                // source, a company when the source supports companies, and neither
                // invalid-character flag set. The company check is skipped entirely when
                // SupportsCompanies is false.
                return Error == null && !string.IsNullOrWhiteSpace(DataSourceName) && (!SupportsCompanies || !string.IsNullOrWhiteSpace(Company)) &&
                       !IsReportNameInputInvalid && !IsDescriptionInputInvalid;
            }
        }

        public ObservableCollection<RootFolderViewModel> Folders
        {
            // Each collection is created on first read and then reused, so bindings always get the
            // same instance.
            get { return myFolders ?? (myFolders = new ObservableCollection<RootFolderViewModel>()); }
        }

        public ObservableCollection<string> DataSourceNames
        {
            get { return myDataSourceNames ?? (myDataSourceNames = new ObservableCollection<string>()); }
        }

        public ObservableCollection<string> Companies
        {
            get { return myCompanies ?? (myCompanies = new ObservableCollection<string>()); }
        }

        public bool SupportsCompanies
        {
            get 
            { 
                return mySupportsCompanies; 
            }
            set
            {
                if (mySupportsCompanies != value)
                {
                    mySupportsCompanies = value;
                    OnPropertyChanged(nameof(SupportsCompanies));
                }
            }
        }

        public string DataSourceName
        {
            get { return myDataSourceName; }
            set
            {
                if (myDataSourceName != value)
                {
                    myDataSourceName = value;
                    Companies.Clear();
                    // Looks up settings for the new source; a null entry gives false through the
                    // null-conditional and the coalesce.
                    bool supportsCompanies = JetDataSourceSettings.DataSources[DataSourceName]?.SupportsCompanies ?? false;
                    if (supportsCompanies)
                    {
                        // Companies come from opening the data source. The stored default company
                        // is then selected, which raises Company and CanPublish changes.
                        Companies.AddRange(DataSourceManager.Instance.OpenDataSource(DataSourceName).GetCompanies());
                        Company = (string)JetDataSourceSettings.DataSources[DataSourceName].DefaultCompany;
                    }
                    else
                    {
                        // Clearing Company stops a previous source's company from reaching the
                        // upload context.
                        Company = null;
                    }

                    // SupportsCompanies is updated after Company, and the DataSourceName
                    // notification is raised last, once the company list and the selected company
                    // agree.
                    SupportsCompanies = supportsCompanies;
                    OnPropertyChanged("DataSourceName");
                    OnPropertyChanged(nameof(CanPublish));
                }
            }
        }

        public string Company
        {
            get { return myCompany; }
            set
            {
                if (myCompany != value)
                {
                    myCompany = value;
                    OnPropertyChanged("Company");
                    OnPropertyChanged(nameof(CanPublish));
                }
            }
        }

        public RootFolderViewModel RootFolder
        {
            get { return myRootFolder; }

            set
            {
                if (myRootFolder != value)
                {
                    myRootFolder = value;
                    OnPropertyChanged("RootFolder");
                }
            }
        }

        public Window Owner { get; set;}

        public bool HasValidationErrors
        {
            get
            {
                return myHasValidationErrors;
            }
            set
            {
                if (myHasValidationErrors != value)
                {
                    myHasValidationErrors = value;
                    OnPropertyChanged("HasValidationErrors");
                }
            }
        }

        public string WorkbookPath { get; }
        private Guid? ReportId { get;  }
        public bool IsReportNameInputInvalid { get; set; }
        public bool IsDescriptionInputInvalid { get; set; }

        private IServiceClientProvider ServiceClientProvider { get; }
       
        public PublishViewModel(string workbookPath, Guid? reportId, IServiceClientProvider serviceClientProvider)
        {
            // The name starts as the workbook file name without its extension, so
            // "C:\Reports\Sales.xlsx" gives "Sales", and the setter validates it straight away.
            ReportName = Path.GetFileNameWithoutExtension(workbookPath);
            ReportDescription = string.Empty;
            
            WorkbookPath = workbookPath;
            ReportId = reportId;
            // Without a provider no server call is made here, no folder tree is built and
            // RootFolder stays null.
            if (serviceClientProvider != null)
            {
                ServiceClientProvider = serviceClientProvider;
                InitializeFolderList();
            }

            // Every configured source except those of the NoDataSource type is offered.
            JetDataSourceSettings.DataSources.Where(ds => ds.Type != DataSourceType.NoDataSource).ForEach(ds => DataSourceNames.Add(ds.Name));

            // Only a real default source is preselected; the DataSourceName setter then loads its
            // companies.
            if(JetDataSourceSettings.DataSources.Default.Type != DataSourceType.NoDataSource)
                DataSourceName = JetDataSourceSettings.DataSources.Default.Name;
        }

        /// <summary>
        /// Publishes The selected Jet Report to BelroTia Server.
        /// </summary>
        /// <returns>true if the report is published succesfully.</returns>
        public virtual bool Publish()
        {
            if (WorkbookPath.StartsWith(httpsPrefix))
            {
                try
                {
                    GetGraphClient graphClient;
                    // check if the current user is already authenticated.
                    var dataSourceInfo = JetDataSourceSettings.DataSources[DataSourceName].Clone();
                    // The service-tier flag is set on the value returned by Clone before
                    // ShouldImpersonate is read.
                    dataSourceInfo.IsRunningInServiceTier = true;
                    if (dataSourceInfo.ShouldImpersonate)
                    {
                        // For impersonating sources the user's directory credentials are checked
                        // first. If they are not valid, a modal window asks for them, and
                        // cancelling it ends Publish with false before anything is uploaded.
                        using (var authServiceClient = ServiceClientProvider.GetDataSourceServiceClient())
                            if (!authServiceClient.ValidateMyADCredentials())
                            {
                                // If not, Open Authentication window to enter creds.
                                var adWindow = new ADAuthenticationWindow("Jet Hub", authServiceClient) { Owner = Owner, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                                if (!(bool)adWindow.ShowDialog()) return false;
                            }
                    }
                    graphClient = new GetGraphClient();
                    // A failed authentication and a failed stream fetch both show the same
                    // not-authorized warning and return false.
                    if (!graphClient.AuthenticateGraphClient())
                    {
                        JetMessageBoxNoHeader.Show(string.Format(StringResources.Office365AuthenticationNotAuthorized, Environment.NewLine),
                            ExcelContext.Instance.Handle, JetDialogIcon.Warning);
                        return false;
                    }
                    // get graph stream.
                    if(!graphClient.GetStream(WorkbookPath))
                    {
                        JetMessageBoxNoHeader.Show(string.Format(StringResources.Office365AuthenticationNotAuthorized, Environment.NewLine),
                            ExcelContext.Instance.Handle, JetDialogIcon.Warning);
                        return false;
                    }

                    using (var reportServiceClient = ServiceClientProvider.GetReportServiceClient())
                    {
                        Guid? folder = null;
                        // Choosing the top Reports node sends null as the folder id; any other
                        // node sends its own Id.
                        if (!RootFolder.SelectedFolder.IsRootFolder) folder = RootFolder.SelectedFolder.Id;

                        // An existing report keeps its id; otherwise a new Guid is made for this
                        // upload.
                        var reportId = ReportId ?? Guid.NewGuid();
                        var reportUploadType = ReportUploadType.New;

                        // Checks if current report exists and confirms if the report is to be replaced.
                        var reportConflictResult = reportServiceClient.IsUniqueReportNameForUser(reportId, folder, ReportName);
                        // When the name clashes, a conflict window offers the suggested new name
                        // and the user picks an upload type. Closing the window without a choice
                        // leaves ReportUploadType null, and Publish returns false.
                        if (!reportConflictResult.IsUniqueReportName)
                        {
                            var reportConflictWindow = new PublishReportNameConflictWindow(new PublishReportNameConflictViewModel(reportConflictResult.NewReportName))
                                { Owner = Owner, WindowStartupLocation = WindowStartupLocation.CenterOwner };

                            reportConflictWindow.ShowDialog();

                            if (reportConflictWindow.ViewModel.ReportUploadType.HasValue)
                                reportUploadType = reportConflictWindow.ViewModel.ReportUploadType.Value;
                            else
                                return false;
                        }
                        // The whole stream is read into one array sized by the stream length cast
                        // to int.
                        byte[] workbookBytes = new byte[(int)graphClient.newStream.Length];
                        graphClient.newStream.Read(workbookBytes, 0, (int)graphClient.newStream.Length);
                        // The upload context carries the data source's Id and Company; Company is
                        // null when the source has no companies.
                        var publishContext = new ReportUploadContext(ReportUploadSource.UploadAsAdmin, reportId,
                            folder, ReportName, ReportDescription, workbookBytes, reportUploadType,
                            JetDataSourceSettings.DataSources[DataSourceName].Id, Company);
                        
                        reportServiceClient.UploadReport(publishContext);
                    }
                    // Closes the stream created from Graph API.
                    graphClient.newStream.Close();
                    // The graph stream is closed and the client disposed once the upload call has
                    // returned.
                    graphClient.Dispose();
                    return true;
                }
                catch (Exception ex)
                {
                    // ShowNextError is set before handling so that this error is shown, and
                    // Publish then reports failure by returning false.
                    ErrorHandler.ShowNextError = true; ErrorHandler.Handle(ex);
                    return false;
                }
            }
            else
            {
                try
                {
                    var dataSourceInfo = JetDataSourceSettings.DataSources[DataSourceName].Clone();
                    dataSourceInfo.IsRunningInServiceTier = true;
                    if (dataSourceInfo.ShouldImpersonate)
                    {
                        using (var authServiceClient = ServiceClientProvider.GetDataSourceServiceClient())
                            if (!authServiceClient.ValidateMyADCredentials())
                            {
                                // If not, Open Authentication window to enter creds.
                                var adWindow = new ADAuthenticationWindow("Jet Hub", authServiceClient) { Owner = Owner, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                                if (!(bool)adWindow.ShowDialog()) return false;
                            }
                    }

                    using (var reportServiceClient = ServiceClientProvider.GetReportServiceClient())
                    using (var fileStream = new FileStream(WorkbookPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        Guid? folder = null;
                        if (!RootFolder.SelectedFolder.IsRootFolder) folder = RootFolder.SelectedFolder.Id;

                        var reportId = ReportId ?? Guid.NewGuid();
                        var reportUploadType = ReportUploadType.New;

                        // Checks if current report exists and confirms if the report is to be replaced.
                        var reportConflictResult = reportServiceClient.IsUniqueReportNameForUser(reportId, folder, ReportName);
                        if (!reportConflictResult.IsUniqueReportName)
                        {
                            var reportConflictWindow = new PublishReportNameConflictWindow(new PublishReportNameConflictViewModel(reportConflictResult.NewReportName))
                                { Owner = Owner, WindowStartupLocation = WindowStartupLocation.CenterOwner };

                            reportConflictWindow.ShowDialog();

                            if (reportConflictWindow.ViewModel.ReportUploadType.HasValue)
                                reportUploadType = reportConflictWindow.ViewModel.ReportUploadType.Value;
                            else
                                return false;
                        }

                        byte[] workbookBytes = new byte[(int)fileStream.Length];
                        fileStream.Read(workbookBytes, 0, (int)fileStream.Length);
                        var publishContext = new ReportUploadContext(ReportUploadSource.UploadAsAdmin, reportId,
                            folder, ReportName, ReportDescription, workbookBytes, reportUploadType,
                            JetDataSourceSettings.DataSources[DataSourceName].Id, Company);
                        reportServiceClient.UploadReport(publishContext);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    ErrorHandler.ShowNextError = true; ErrorHandler.Handle(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds the folder list to be shown in folder selection window.
        /// </summary>
        private void InitializeFolderList()
        {
            // Both values stay null when a server call fails; the error goes to ErrorHandler, and
            // InitializeRootFolder receives whatever was read.
            Folder folder = null;
            Guid? parentFolderId = null;

            try
            {
                using (var reportServiceClient = ServiceClientProvider.GetReportServiceClient())
                {
                    // A recursive read starting from a null folder returns the whole tree in one
                    // call.
                    folder = reportServiceClient.ReadFolder(null, recursive: true);

                    if (ReportId != null)
                    {
                        // A failure reading the report is handled on its own, so the folder tree
                        // read above is still used, just with no folder preselected.
                        try
                        {
                            var report = reportServiceClient.ReadReport((Guid)ReportId);
                            if (report != null)
                                parentFolderId = report.FolderId;
                        }
                        catch (Exception ex)
                        {
                            ErrorHandler.Handle(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.Handle(ex);
            }
            // Assigns the field directly, so no RootFolder change is raised during construction.
            myRootFolder = InitializeRootFolder(folder, parentFolderId);

            Folders.Add(myRootFolder);
        }

        /// <summary>
        /// Initializes the root folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="parentFolderId">The parent folder identifier.</param>
        private RootFolderViewModel InitializeRootFolder(Folder folder, Guid? parentFolderId)
        {
            // A null folder is rejected with ArgumentNullException.
            if (folder == null) throw new ArgumentNullException("folder");

            var rootFolder = new RootFolderViewModel();
            // A new top node, named by ReportsCaption and marked IsRootFolder, takes the server
            // root's children; the server root itself is not shown.
            var rootChildFolder = new Folder(Guid.NewGuid(), StringResources.ReportsCaption, null, null) { IsRootFolder = true };
            folder.ChildFolders.ForEach(f => rootChildFolder.ChildFolders.Add(f));
            var clientFolder = new FolderViewModel(rootChildFolder);

            // If the report's folder is found it becomes the selection; otherwise, and for a new
            // report, the top node is selected.
            if (parentFolderId != null)
                rootFolder.SelectedFolder = FindFolder(clientFolder, (Guid)parentFolderId);

            if (rootFolder.SelectedFolder == null)
                rootFolder.SelectedFolder = clientFolder;

            // Expanding the selected node also expands all its ancestors, so a deeply nested
            // preselected folder is visible when the dialog opens.
            rootFolder.SelectedFolder.IsExpanded = true;
            rootFolder.SelectedFolder.IsSelected = true;

            rootFolder.ChildFolders.Add(clientFolder);

            return rootFolder;
        }

        /// <summary>
        /// Finds the folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="folderId">The folder id.</param>
        private FolderViewModel FindFolder(FolderViewModel folder, Guid folderId)
        {
            FolderViewModel selectedFolder = null;

            // Searches depth-first, checking the node itself and then each child subtree in order,
            // and stops at the first match; it returns null when the id is absent. For example,
            // searching for C in the tree Root→A→C, Root→B checks Root, A and C and never visits
            // B.
            if (folder.Id == folderId)
                return folder;

            foreach (var child in folder.ChildFolders)
            {
                selectedFolder = FindFolder(child, folderId);
                if (selectedFolder != null) break;
            }
            return selectedFolder;
        }


        #region IDataErrorInfo Members
        public string Error
        {
            // Only the report name counts toward Error; description problems block publishing
            // through IsDescriptionInputInvalid in CanPublish instead.
            get { return this["ReportName"]; }
        }

        public string this[string propertyName]
        {
            get
            {
                string result = null;

                // The checks run in order, so a blank name reports the blank-name message and
                // never the character message. Any other property name yields null.
                if (propertyName == nameof(ReportName) && String.IsNullOrEmpty(this.ReportName))
                {
                    result = StringResources.BlankReportNameErrorMessage;
                }
                else if (propertyName == nameof(ReportName) && IsReportNameInputInvalid)
                {
                    result = string.Format(StringResources.FormInputDoesNotSupportTheFollowingCharactersMessage, @"\ / : * ? "" < > | &#");
                }
                else if (propertyName == nameof(ReportDescription) && IsDescriptionInputInvalid)
                {
                    result = string.Format(StringResources.FormInputDoesNotSupportTheFollowingCharactersMessage, @"< > &#");
                }
                // Every query overwrites HasValidationErrors, so it reflects only the property
                // asked about last.
                HasValidationErrors = !string.IsNullOrWhiteSpace(result);

                return result;
            }
        }
        #endregion
    }
}
