/*
 * Builds the settings pages for this kind of data source and imports drilldown forms and table
 * details from an object file the user picks. GetPages creates each page view model and keeps it
 * in a property. It also subscribes to the settings that affect the connection, so the connection
 * page knows to reload its company and database lists. The import command shows a file dialog and
 * runs both imports behind a progress window. Drilldown forms are imported only when centralized
 * settings are off; table details go either to the settings service or to a local file.
 */
using TalbeTia.UI.Windows;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared.Nav;
using Telrirex.Data;
using GartaDex;
using GartaDex.Resources;
using System.Collections.Generic;
using System.Windows.Input;
using TalbeTia.UI.Controls;
using System;
using System.Xml;
using System.Windows;
using System.Globalization;
using Microsoft.Win32;
using Telrirex.Services.Client.Clients;
using TalbeTia;
using System.Xml.Linq;
using System.IO;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    class NavCFrontViewModel : DataSourceViewModel
    {
        #region Private Members

        /// <summary>
        /// Backing field for the command, created on first access of
        /// ImportDrilldownFormsAndTableDetailsCommand.
        /// </summary>
        private ICommand myImportDrilldownFormsAndTableDetailsCommand;

        #endregion

        #region Properties

        /// <summary>
        /// Re-types the base Info for this page set; the constructor hands a
        /// NavCFrontDataSourceInfo to the base, and every page factory below passes this typed Info
        /// on.
        /// </summary>
        public new NavCFrontDataSourceInfo Info
        {
            get
            {
                return (NavCFrontDataSourceInfo)base.Info;
            }
        }

        public override ICommand ImportDrilldownFormsAndTableDetailsCommand
        {
            get
            {
                // Built once and then reused, so every binding shares one command; the command
                // parameter is cast to Window, so the binding must pass the owning window, and
                // CanExecute always returns true.
                if (myImportDrilldownFormsAndTableDetailsCommand == null)
                {
                    myImportDrilldownFormsAndTableDetailsCommand = new Command(window => ImportDrilldownFormsAndTableDetails((Window)window), canExecuteParameter => true);
                }

                return myImportDrilldownFormsAndTableDetailsCommand;
            }
        }

        private NavConnectionViewModel ConnectionViewModel { get; set; }

        private AuthenticationViewModel AuthenticationViewModel { get; set; }

        private NavGeneralViewModel GeneralViewModel { get; set; }

        private NavDisplayViewModel DisplayViewModel { get; set; }

        private WebServiceViewModel WebServiceViewModel { get; set; }

        private NavCFrontAdvancedViewModel AdvancedViewModel { get; set; }

        #endregion

        #region Constructor

        public NavCFrontViewModel(NavCFrontDataSourceInfo info)
            : base(info)
        {
        }


        #endregion

        #region Public Methods

        /// <summary>
        /// Keeps only the languages whose LCID resolves to a CultureInfo and picks the current one
        /// from currentLcid, falling back to the first kept entry.
        /// </summary>
        public static List<NavLanguageInfo> LoadLanguages(out NavLanguageInfo currentLanguage, int currentLcid)
        {
            var result = new List<NavLanguageInfo>();

            foreach (NavLanguageInfo item in NavLanguages.ToArray())
            {
                try
                {
                    // NoLoadLanguage is kept without a culture check.
                    if (!item.Equals(NavLanguageInfo.NoLoadLanguage))
                    {
                        // The result is discarded; the call only serves as a test, and an unknown
                        // LCID throws one of the two exceptions caught below, which drops the
                        // item.
                        CultureInfo.GetCultureInfo(item.LCID);
                    }
                    result.Add(item);
                }
                catch (CultureNotFoundException)
                {

                }
                catch (ArgumentException)
                {

                }
            }

            // Example: if currentLcid maps to a language whose culture could not be created, that
            // language was dropped above, so result[0] becomes the current language.
            currentLanguage = NavLanguages.GetLanguage(currentLcid);

            if (!result.Contains(currentLanguage))
            {
                currentLanguage = result[0];
            }
            return result;
        }

        #endregion

        #region Base Overrides

        /// <summary>
        /// Page order is general, authentication, connection, display, web service (only outside
        /// express modes), then advanced. Nine settings across four pages feed
        /// ViewModel_PropertyChanged, which writes to ConnectionViewModel.
        /// </summary>
        protected override IEnumerable<IPageViewModel> GetPages()
        {
            GeneralViewModel = CreateNavGeneralView();
            GeneralViewModel.ClientPath.PropertyChanged += ViewModel_PropertyChanged;

            AuthenticationViewModel = CreateAuthenticationViewModel();
            AuthenticationViewModel.WindowsAuthentication.PropertyChanged += ViewModel_PropertyChanged;
            AuthenticationViewModel.UserName.PropertyChanged += ViewModel_PropertyChanged;
            AuthenticationViewModel.Password.PropertyChanged += ViewModel_PropertyChanged;

            ConnectionViewModel = CreateConnectionViewModel();
            ConnectionViewModel.Server.PropertyChanged += ViewModel_PropertyChanged;
            ConnectionViewModel.Database.PropertyChanged += ViewModel_PropertyChanged;
            ConnectionViewModel.CurrentServerType.PropertyChanged += ViewModel_PropertyChanged;
            ConnectionViewModel.CurrentNetType.PropertyChanged += ViewModel_PropertyChanged;

            DisplayViewModel = CreateDisplayViewModel();
            WebServiceViewModel = CreateWebServiceViewModel();
            AdvancedViewModel = CreateAdvancedViewModel();
            AdvancedViewModel.CFrontDirectory.PropertyChanged += ViewModel_PropertyChanged;


            var result = new List<IPageViewModel> { GeneralViewModel, AuthenticationViewModel, ConnectionViewModel, DisplayViewModel };

            // Both the real and the simulated express mode hide the web service page, though its
            // view model is still created above.
            if (!ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress)
            {
                result.Add(WebServiceViewModel);
            }

            result.Add(AdvancedViewModel);

            return result;
        }

        private WebServiceViewModel CreateWebServiceViewModel()
        {
            return new WebServiceViewModel(Info, StringResources.WebServiceHeader, StringResources.WebServiceCaption);
        }

        private NavDisplayViewModel CreateDisplayViewModel()
        {
            return new NavDisplayViewModel(Info, StringResources.DisplayHeader, StringResources.DisplayCaption);
        }

        private NavConnectionViewModel CreateConnectionViewModel()
        {
            return new NavConnectionViewModel(Info, StringResources.ConnectionHeader, StringResources.ConnectionCaption);
        }

        private NavGeneralViewModel CreateNavGeneralView()
        {
            // The language list and current selection are derived from the data source's stored
            // LCID.
            var navLanguages = LoadLanguages(out var currentLanguage, Info.LCID);
            return new NavGeneralViewModel(Info, navLanguages, currentLanguage, StringResources.GeneralDataSourcesHeader, StringResources.GeneralCaption);
        }

        private AuthenticationViewModel CreateAuthenticationViewModel()
        {
            return new AuthenticationViewModel(Info, StringResources.AuthenticationHeader, StringResources.AuthenticationCaption, false);
        }

        private NavCFrontAdvancedViewModel CreateAdvancedViewModel()
        {
            return new NavCFrontAdvancedViewModel(Info, StringResources.AdvancedDataSourcesSettingsHeader, StringResources.AdvancedCaption);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Does nothing unless the dialog returns true. An exception captured from the worker is
        /// rethrown only after the using block has ended, so the wait cursor is restored first. The
        /// success message appears only when no exception came back.
        /// </summary>
        private void ImportDrilldownFormsAndTableDetails(Window owner)
        {
            OpenFileDialog navObjectFileDialog = GetImportFileDialog();

            bool? result = navObjectFileDialog.ShowDialog(owner);
            if (result == true)
            {
                Exception exception;
                using (new WpfWaitCursor())
                {
                    exception = ShowImportProgressForm(owner, navObjectFileDialog.FileName);
                }

                if (exception != null)
                {
                    throw exception;
                }

                TelrirexMessageBoxNoHeader.Show(StringResources.DrilldownFormsAndTableDetailsImportedMessage, owner, icon: TelrirexDialogIcon.Success, buttons: TelrirexDialogButtons.OK);
            }
        }

        private OpenFileDialog GetImportFileDialog()
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = StringResources.TextFileFilter;
            dialog.FilterIndex = 0;
            dialog.Multiselect = false; //change if we want to import from multiple files at the same time
            dialog.CheckFileExists = true;
            dialog.CheckPathExists = true;
            dialog.Title = StringResources.NavisionObjectFileCaption;

            return dialog;
        }

        /// <summary>
        /// Runs both imports on the progress window's worker and returns the exception its error
        /// callback stored, or null. Drilldown forms run first; if they throw, the exception leaves
        /// the lambda and table details are not imported.
        /// </summary>
        private Exception ShowImportProgressForm(Window owner, string objectFilePath)
        {
            Exception threadException = null;
            MultiThreadedProgressWindow.ShowWindow(StringResources.ImportingTableDetailsAndDrilldownFormsCaption, () =>
            {
                ImportDrilldownForms(objectFilePath);
                ImportTableDetails(objectFilePath);
            }, exception =>
            {
                threadException = exception;
            }, owner);

            return threadException;
        }

        /// <summary>
        /// Merges the object file into the existing drilldown forms and rewrites
        /// Info.DrilldownFormsPath as indented XML. The whole step is skipped when centralized
        /// settings are on.
        /// </summary>
        private void ImportDrilldownForms(string objectFilePath)
        {
            try
            {
                if (!TelrirexSettings.Instance.UseCentralizedSettings)
                {
                    NavDrilldownForms currentDrilldownForms = LoadExistingDrilldownForms();

                    using (Stream filestream = File.Open(objectFilePath, FileMode.Open))
                    {
                        try
                        {
                            currentDrilldownForms.LoadObjectFile(filestream);
                        }
                        catch (InvalidNavObjectFileException)
                        {
                            // An invalid file becomes a BelroTiaException here, which the outer
                            // catch then wraps again with the import error message.
                            throw new BelroTiaException(StringResources.InvalidNavObjectFileMessage);
                        }
                    }

                    using (var file = new XmlTextWriter(Info.DrilldownFormsPath, null))
                    {
                        file.Formatting = Formatting.Indented;
                        file.WriteStartDocument();
                        currentDrilldownForms.Write(file);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the invalid-file one, is reported as a drilldown import
                // error; the inner message follows a line break.
                throw new BelroTiaException(string.Format(StringResources.DrilldownFormsImportErrorMessage, Environment.NewLine, ex.GetErrorMessage()), ex);
            }
        }

        /// <summary>
        /// A load failure is treated as having no existing forms, so the import starts from an
        /// empty set.
        /// </summary>
        private NavDrilldownForms LoadExistingDrilldownForms()
        {
            try
            {
                return Info.GetDrilldownForms();
            }
            catch (NavDrilldownFormLoadException)
            {

                return new NavDrilldownForms();
            }
        }

        /// <summary>
        /// Opens a data source from Info to get its schema tables, which LoadObjectsFromFile needs
        /// when reading the file. The file stream and the data source are both disposed before the
        /// merged details are saved.
        /// </summary>
        private void ImportTableDetails(string objectFilePath)
        {
            try
            {
                NavObjects currentNavObjects = LoadExistingTableDetails();

                using (Stream objectFilestream = File.Open(objectFilePath, FileMode.Open))
                using (var dataSource = (INavDataSource)TelrirexDataSourceFactory.CreateDataSource(Info))
                {
                    try
                    {
                        currentNavObjects.LoadObjectsFromFile(objectFilestream, dataSource.NavSchema.Tables);
                    }
                    catch (InvalidNavObjectFileException)
                    {
                        throw new BelroTiaException(StringResources.InvalidNavObjectFileMessage);
                    }
                }

                SaveTableDetails(currentNavObjects);
            }
            catch (Exception ex)
            {
                throw new BelroTiaException(string.Format(StringResources.TableDetailsImportErrorMessage, Environment.NewLine, ex.GetErrorMessage()), ex);
            }
        }

        /// <summary>
        /// Returns an empty NavObjects when Info has no Id, when the service returns no XML, when
        /// the local file is missing, or when loading throws NavObjectsLoadException.
        /// </summary>
        private NavObjects LoadExistingTableDetails()
        {
            if (Info.Id != null)
            {
                try
                {
                    if (TelrirexSettings.Instance.UseCentralizedSettings)
                    {
                        using (DataSourceServiceClient client = TelrirexSettingsServiceClientProvider.Instance.GetDataSourceServiceClient())
                        {
                            XElement tableDetailsXml = client.ReadTableDetails(Info.Id.Value);
                            if (tableDetailsXml != null)
                            {
                                return NavObjects.Load(tableDetailsXml.CreateReader());
                            }
                        }
                    }
                    else
                    {
                        if (File.Exists(Info.TableDetailsPath))
                        {
                            return NavObjects.Load(File.Open(Info.TableDetailsPath, FileMode.Open));
                        }
                    }
                }
                catch (NavObjectsLoadException)
                {

                }
            }

            return new NavObjects();
        }

        /// <summary>
        /// Writes the merged table details either to the settings service or to
        /// Info.TableDetailsPath, depending on the centralized settings flag.
        /// </summary>
        private void SaveTableDetails(NavObjects navObjects)
        {
            if (TelrirexSettings.Instance.UseCentralizedSettings)
            {
                // Without an Id there is no service record to write to, so the imported details
                // are not saved.
                if (Info.Id == null)
                {
                    return;
                }

                using (var stringWriter = new MemoryStream(1000))
                using (var file = new XmlTextWriter(stringWriter, null))
                using (DataSourceServiceClient client = TelrirexSettingsServiceClientProvider.Instance.GetDataSourceServiceClient())
                {
                    file.Formatting = Formatting.Indented;
                    file.WriteStartDocument();
                    navObjects.Write(file);
                    // The writer is still open here, so it is flushed to push every byte into the
                    // memory stream before ToArray reads it.
                    file.Flush();

                    // The bytes are decoded as UTF-8 and parsed into an XElement, because the
                    // service call takes XML rather than a stream.
                    string tableDetails = System.Text.Encoding.UTF8.GetString(stringWriter.ToArray());

                    client.CreateTableDetails(Info.Id.Value, XElement.Parse(tableDetails));
                }
            }
            else
            {
                // The local table details file is overwritten with the full merged set.
                using (var file = new XmlTextWriter(Info.TableDetailsPath, null))
                {
                    file.Formatting = Formatting.Indented;
                    file.WriteStartDocument();
                    navObjects.Write(file);
                }
            }
        }

        /// <summary>
        /// Reacts only to changes of the setting's Value. It flags the connection page to fetch its
        /// company and database lists again, since server, credentials or paths may have changed.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SettingViewModel<object>.Value))
            {
                ConnectionViewModel.ReloadCompanies = true;
                ConnectionViewModel.ReloadDatabases = true;
            }
        }

        #endregion
    }
}
