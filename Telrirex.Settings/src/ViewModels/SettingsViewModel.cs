/*
 * A view model for a settings window that builds its list of settings pages on first access,
 * tracks the selected page, and offers commands that export or import settings through file
 * dialogs. Each page view model is created on first use by a private property and then cached. The
 * same instance therefore serves the page list, ShowLicense, ShowCentralizedSettings and the
 * refresh after an import. Which pages appear depends on product flags from ProductManager, on
 * whether a license token exists, and on the platform setting. Import loads a file into the shared
 * TelrirexSettings instance and then asks the page view models to reread their values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Telemetry.Models;
using StringResources = GartaDex.Resources.StringResources;
using ProductManager = GartaDex.ProductManager;
using LicenseManager = Telrirex.Framework.LicenseManager;

namespace Telrirex.Settings.ViewModels
{
    /// <summary>
    /// The Settings View Model is used through the Settings View to open/save/update various Settings.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class SettingsViewModel : INotifyPropertyChanged
    {
        #region Member Variables

        private ObservableCollection<PageViewModel> myPages;
        private SmtpViewModel mySmtp;
        private AIViewModel myAISettings;
        private CentralizedSettingsViewModel myCentralizedSettings;
        private GeneralViewModel myGeneral;
        private LicensingViewModel myLicensing;
        private ExcelViewModel myExcelSettings;
        private LicenseActivationRequiredViewModel myLicensingActivationRequiredSettings;
        private LoggingViewModel myLoggingSettings;
        private PerformanceViewModel myPerformanceSettings;
        private RibbonItemsViewModel myRibbonItems;
        private UpdatesViewModel myUpdatesSettings;
        private PageViewModel myCurrentPage;
        private ICommand myExportCommand;
        private ICommand myImportCommand;

        #endregion

        #region Public Properties

        /// <summary>
        /// The list is built once, by CreatePages on the first read, and is never rebuilt. Later
        /// changes come only from ShowLicense editing it in place.
        /// </summary>
        public ObservableCollection<PageViewModel> Pages => myPages ?? (myPages = CreatePages());

        /// <summary>
        /// Each command is created on first access and can always execute.
        /// </summary>
        public ICommand ImportCommand =>
            myImportCommand ?? (myImportCommand = new Command(parameter => Import(), parameter => true));

        public ICommand ExportCommand =>
            myExportCommand ?? (myExportCommand = new Command(parameter => Export(), parameter => true));

        public PageViewModel CurrentPage
        {
            // Defaults to the first page, which CreatePages always makes the general page. Reading
            // this property forces the page list to be built.
            get => myCurrentPage ?? (myCurrentPage = Pages[0]);
            set
            {
                // Change notification is raised only when a different page is assigned.
                if (myCurrentPage != value)
                {
                    myCurrentPage = value;
                    NotifyPropertyChanged(nameof(CurrentPage));
                }
            }
        }

        /// <summary>
        /// Reading this or the next property creates the underlying page view model if it does not
        /// exist yet, even when that page is not in the list.
        /// </summary>
        public bool CultureChanged => GeneralSettings.CultureChanged;

        public bool SoftwareUpdateNotificationsDisabled => UpdatesSettings.WasDisabled;

        /// <summary>
        /// Set by the caller and checked by ShowCentralizedSettings before it switches pages.
        /// </summary>
        public bool IsCentralizedSettingsDefault { get; set; }

        public bool IsTelrirexFinancials => ProductManager.Instance.IsTelrirexFinancials;

        #endregion

        #region Private Properties

        private SmtpViewModel SmtpSettings => mySmtp ?? (mySmtp = new SmtpViewModel());

        private CentralizedSettingsViewModel CentralizedSettings =>
            myCentralizedSettings ?? (myCentralizedSettings = new CentralizedSettingsViewModel());

        private GeneralViewModel GeneralSettings => myGeneral ?? (myGeneral = new GeneralViewModel());

        private LicensingViewModel LicensingSettings => myLicensing ?? (myLicensing = new LicensingViewModel());

        /// <summary>
        /// The constructor stores the flag before any property can be read, so the page always
        /// receives the caller's value.
        /// </summary>
        private ExcelViewModel ExcelSettings => myExcelSettings ?? 
            (myExcelSettings = new ExcelViewModel(CanTogglePreserveConditionalFormatSetting));

        private LicenseActivationRequiredViewModel LicensingActivationRequiredSettings => 
            myLicensingActivationRequiredSettings ?? 
            (myLicensingActivationRequiredSettings = new LicenseActivationRequiredViewModel());

        private LoggingViewModel LoggingSettings => myLoggingSettings ?? 
            (myLoggingSettings = new LoggingViewModel());

        private AIViewModel AISettings => myAISettings ?? 
            (myAISettings = new AIViewModel());

        private PerformanceViewModel PerformanceSettings => myPerformanceSettings ?? 
            (myPerformanceSettings = new PerformanceViewModel());

        private RibbonItemsViewModel RibbonItems => myRibbonItems ?? (myRibbonItems = new RibbonItemsViewModel());

        private UpdatesViewModel UpdatesSettings => myUpdatesSettings ?? 
            (myUpdatesSettings = new UpdatesViewModel(WindowHandle));

        /// <summary>
        /// The standard dialog filter format of alternating description and pattern, giving two
        /// entries: XML files and all files.
        /// </summary>
        private string FileFilter => StringResources.TelrirexSettingsFilesCaption + "  (*.xml)|*.xml|" + StringResources.AllFilesCaption + "|*.*";

        private bool CanTogglePreserveConditionalFormatSetting { get; set; }

        private IntPtr WindowHandle { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores its arguments; pages and commands are created later on demand.
        /// </summary>
        public SettingsViewModel(bool canTogglePreserveConditionalFormatSetting, IntPtr windowHandle)
        {
            CanTogglePreserveConditionalFormatSetting = canTogglePreserveConditionalFormatSetting;
            WindowHandle = windowHandle;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Swaps the activation-required page for the licensing page at index 1, right after the
        /// general page. For example, [General, ActivationRequired, Excel, ...] becomes [General,
        /// Licensing, Excel, ...] and Licensing is selected. If the activation page is not listed,
        /// nothing happens.
        /// </summary>
        public void ShowLicense()
        {
            if (Pages.Contains(LicensingActivationRequiredSettings))
            {
                Pages.Remove(LicensingActivationRequiredSettings);
                Pages.Insert(1, LicensingSettings);
                CurrentPage = LicensingSettings;
            }
        }

        public void ShowCentralizedSettings()
        {
            // Acts only when the flag is set and the page was added by CreatePages; it selects the
            // page and switches its mode to centralized.
            if (IsCentralizedSettingsDefault && Pages.Contains(CentralizedSettings))
            {
                CurrentPage = CentralizedSettings;
                CentralizedSettings.UseCentralizedSettings = 
                    Services.Shared.Models.DataSourceSettingsType.Centralized;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Page order is fixed: general first, then the optional pages in the order below.
        /// </summary>
        private ObservableCollection<PageViewModel> CreatePages()
        {
            var pages = new ObservableCollection<PageViewModel>
            {
                GeneralSettings
            };

            var isExpress = ProductManager.Instance.IsExpress;
            var isTelrirexFinancials = ProductManager.Instance.IsTelrirexFinancials;
            // The token copy is read once and serves both the platform check and the choice
            // between licensing pages.
            var currentToken = LicenseManager.Instance.GetTokenCopy();
            var showLicensingActivationRequired = TelrirexSettings.Instance.Platform && currentToken == null;

            // Since showLicensingActivationRequired is true only on the platform with no token,
            // the activation-required branch below is reached only off the platform with no token.
            // On the platform with no token, neither licensing page is added, and SMTP and
            // centralized settings are skipped too.
            if (!isExpress && !isTelrirexFinancials && !showLicensingActivationRequired)
            {
                if (currentToken != null)
                {
                    pages.Add(LicensingSettings);
                }
                else
                {
                    pages.Add(LicensingActivationRequiredSettings);
                }
            }

            if (!isTelrirexFinancials)
            {
                pages.Add(ExcelSettings);
            }

            if (!isExpress && !isTelrirexFinancials && !showLicensingActivationRequired)
            {
                pages.Add(SmtpSettings);
                pages.Add(CentralizedSettings);
            }

            pages.Add(LoggingSettings);

            if (!isTelrirexFinancials)
            {
                pages.Add(PerformanceSettings);
                pages.Add(RibbonItems);
            }

            pages.Add(UpdatesSettings);

            // The AI page is added only on the platform, and only while the report-assist trial
            // has not ended.
            if(!AI.AiAssistManager.IsReportAssistEndOfTrial() && TelrirexSettings.Instance.Platform)
            {
                pages.Add(AISettings);
            }

            return pages;
        }

        private void Export()
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("ApplicationSettings_Export", false), false);
            // ShowDialog returns a nullable bool; only an explicit true, meaning the user chose a
            // file, leads to the export.
            var dialog = new SaveFileDialog
            {
                Filter = FileFilter
            };

            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                try
                {
                    TelrirexSettings.Instance.Export(dialog.FileName);
                    TelrirexMessageBoxNoHeader.Show(StringResources.ExportCompleteMessage, ExcelContext.Instance.Handle);
                }
                catch (BelroTiaException exception)
                {
                    ErrorHandler.ShowError(exception);
                }
            }
        }

        private void Import()
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("ApplicationSettings_Import", false), false);
            var dialog = new OpenFileDialog
            {
                Filter = FileFilter
            };

            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                try
                {
                    TelrirexSettings.Instance.Import(dialog.FileName);
                    TelrirexMessageBoxNoHeader.Show(StringResources.ImportCompleteMessage, ExcelContext.Instance.Handle);
                }
                catch (BelroTiaException exception)
                {
                    ErrorHandler.ShowError(exception);
                }

                // These refreshes run whenever a file was chosen, even if the import failed. Any
                // page view model not created yet is created here by its property.
                LicensingSettings.Refresh();
                ExcelSettings.Refresh();
                CentralizedSettings.Refresh();
                GeneralSettings.Refresh();
                SmtpSettings.Refresh();

                LoggingSettings.Refresh();

                PerformanceSettings.Refresh();

                UpdatesSettings.Refresh();
                RibbonItems.Refresh();
            }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name when there are subscribers.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
