/*
 * Holds the add-in's user settings in one lazily created shared object that is stored as
 * Settings.xml in the application data folder through JetXmlSerializer, which reads and writes the
 * properties marked [Serialize]. Loading runs in a fixed order: defaults from code and the
 * environment, then the file on top, then ribbon, service-tier and Express adjustments, then a
 * member-wise snapshot. Save compares the live object with that snapshot to decide whether to
 * rewrite the file. A file that fails to deserialize is moved aside, replaced by defaults and
 * reported through an exception. Import and Export move settings to and from other files while
 * keeping user-bound values such as tokens and Office 365 identity out of the transfer.
 */
namespace TalbeTia
{
    #region Using Directives

    using Telrirex.Services.Shared.Models.Email;
    using GartaDex;
    using GartaDex.Attributes;
    using GartaDex.Resources;
    using Telemetry = Telrirex.Telemetry;
    using System;
    using System.IO;

    #endregion

    /// <summary>
    /// The constructor is private, so the only object other code reaches is the one built by
    /// Instance; callers change its properties and persist them with Save.
    /// </summary>
    public class JetSettings
    {
        #region Private Fields

        /// <summary>
        /// File name that GetSettingsFilePath joins to EnvironmentUtility.ApplicationDataPath; the
        /// corrupt-file backup is placed in the same folder.
        /// </summary>
        private const string JetSettingsFilename = "Settings.xml";
        /// <summary>
        /// Folder inside the user's personal Documents folder that SnippetDirectory falls back to
        /// when no directory is set.
        /// </summary>
        private const string SnippetFoldername   = "BelroTia Snippets";
        /// <summary>
        /// Element name that Instance looks for in the settings file to tell whether the file
        /// already stores ribbon visibility.
        /// </summary>
        private const string RibbonItemVisibilityName = "RibbonItemVisibility";
        /// <summary>
        /// Backing field for Instance; it stays null until the first read of Instance, which builds
        /// and loads the object.
        /// </summary>
        private static JetSettings myInstance;
        /// <summary>
        /// Created lazily by the Serializer property. MemberwiseClone copies this reference, so a
        /// snapshot taken after it exists shares the same serializer, and the ReferenceEquals check
        /// on it in Equals passes.
        /// </summary>
        private JetXmlSerializer mySerializer;
        /// <summary>
        /// Backing field for SnippetDirectory; a null or empty value makes the getter compute and
        /// store the default folder.
        /// </summary>
        private string mySnippetDirectory;
        /// <summary>
        /// Three-state cache for the disable-local-profile lookup in UseCentralizedSettings, where
        /// null means not yet queried. LoadDefaultValues resets it to null, so each reload queries
        /// again.
        /// </summary>
        private bool? myDisableLocalProfileSettingExists;
        
        private const string UseClassicBrowser = "ClassicBrowser";

        private const string ClassicScheduledTasks = "ClassicScheduledTasks";
                
        private const string TopHatScheduledTaskEditor = "TopHatScheduledTaskEditor";

        #endregion

        #region Public Properties

        public static JetSettings Instance
        {
            get
            {
                if (myInstance == null)
                {
                    // myInstance is assigned before Reload runs, so Reload's own read of Instance
                    // for the snapshot gets this object back instead of building a second one.
                    myInstance = new JetSettings();
                    myInstance.Reload();

                    // A separate serializer only checks whether the element exists in the file;
                    // the values already loaded into myInstance are not changed by it.
                    var serializer = new JetXmlSerializer();
                    if (!myInstance.ShowRibbonModifiedNotification && !serializer.GetSettingExists(GetSettingsFilePath(), RibbonItemVisibilityName))
                    {
                        // Fix detail: Even though we did not enable anything, if Settings.xml
                        // does not have RibbonItemVisibility property, it is likely it was 
                        // the result of a new install or upgrade.
                        myInstance.ShowRibbonModifiedNotification = true;
                        // Unless FileUtility reports the file in use, this writes: either the file
                        // does not exist yet, or the flag now differs from the snapshot that
                        // Reload took while it was still false.
                        myInstance.Save();
                    }
                }
                return myInstance;
            }
        }
        public static bool SettingsExist
        {
            // Goes through GetSettingsFilePath, so even this check creates the application data
            // folder when it is missing.
            get { return File.Exists(GetSettingsFilePath()); }
        }

        #endregion

        #region Public Methods
     
        /// <summary>
        /// Rebuilds all state from defaults plus the file, so any change that was not saved is
        /// lost. The order matters: the file's values are applied on top of fresh defaults, and the
        /// ribbon, service-tier and Express steps come afterwards so they act on what was loaded.
        /// </summary>
        public void Reload()
        {
            try
            { 
                LoadDefaultValues();
                // Reads from the fixed settings path; a missing or unreadable file surfaces here,
                // and only SettingsFileException is caught below.
                Serializer.Deserialize(JetSettings.GetSettingsFilePath(), this);
                // Must follow deserialization so the NewDefaultRibbonItems mask read from the file
                // decides which new items still need showing.
                EnableNewDefaultRibbonItems();
                // Depends on the LastInstalled* values that LoadDefaultValues captured from the
                // environment before the file overwrote ConfigurationServiceServer, the port and
                // JetHubUri.
                OverwriteServiceTierConnectionInformationFromRegistry();
                // Runs on every reload, so in Express the listed ribbon items and the simulation
                // mode are forced back regardless of what the file held.
                SetRequiredExpressSettings();
            }
            catch (SettingsFileException e)
            {
                JetLogger.Instance.Log(e);
                // ReplaceCorruptSettings moves the bad file aside and writes defaults before the
                // exception is built, and the exception carries both the backup path and the
                // settings path. The finally block still runs before the exception leaves Reload,
                // so the caller gets an object reset to defaults with a fresh snapshot.
                throw new CorruptSettingsFileBackedUpAndReplacedException(ReplaceCorruptSettings(), GetSettingsFilePath(), e);  
            }
            finally
            {
                // Runs on success and failure alike: an empty culture from the defaults or the
                // file is replaced by the name of the resource default culture.
                if (string.IsNullOrEmpty(UICulture))
                {
                    UICulture = ResourceUtility.GetDefaultUICulture().ToString();
                }
                // Shallow snapshot that Save uses to detect changes. It copies Instance, which is
                // this object whenever Reload is called on the shared instance.
                OriginalSettings = Instance.MemberwiseClone() as JetSettings;
            }
        }

        /// <summary>
        /// Writes the file when it does not exist, or when FileUtility reports it not in use and
        /// the current Instance differs from the last snapshot; otherwise the write is skipped
        /// without notice.
        /// </summary>
        public void Save(bool sendToTelemetry = false)
        {
            var filepath = GetSettingsFilePath();
            // When the file is missing the condition short-circuits and OriginalSettings is never
            // read. This matters during the first load, where ReplaceCorruptSettings saves before
            // any snapshot exists.
            if (!File.Exists(filepath) || (!FileUtility.FileIsInUse(filepath) && !OriginalSettings.Equals(Instance)))
            {
                Serializer.Serialize(filepath, this); 
            }

            // Telemetry is sent whether or not the file was actually written.
            if (sendToTelemetry)
            {
                SendJetSettings();
            }
        }

        /// <summary>
        /// Reads another settings file over the current values, then restores values tied to this
        /// user and clears the tokens and the skipped-update marker. Nothing is written to disk
        /// here; Save has to be called to persist the import.
        /// </summary>
        public void Import(string path)
        {
            if (File.Exists(path))
            {
                // These values need to remain unchanged
                var sendUsageStatistics = SendUsageStatistics;
                // Copies are taken before deserializing because the imported file overwrites these
                // properties along with everything else.
                var ceipAgreementHasBeenShown = CEIPAgreementHasBeenShown;
                var ceipUserId = CEIPUserId;
                var email = Office365EmailAddress;
                var tenantId = Office365TenantId;
                var enablePreCacheJoins = EnablePreCacheJoins;

                // perform import
                Serializer.Deserialize(path, this);

                // set non-transportable settings 
                ShowRibbonModifiedNotification = false;
                SendUsageStatistics = sendUsageStatistics;
                EnablePreCacheJoins = enablePreCacheJoins;
                CEIPAgreementHasBeenShown = ceipAgreementHasBeenShown;
                CEIPUserId = ceipUserId;
                Office365EmailAddress = email;
                Office365TenantId = tenantId;
                IdentityToken = String.Empty;
                RefreshToken = String.Empty;
                LastUpdateSkipped = String.Empty;
            }
            else
            {
                // A missing path raises BelroTiaException with the formatted message and leaves
                // the current settings untouched.
                throw new BelroTiaException(string.Format(StringResources.ImportedSettingsFileDoesNotExistMessage, path));
            }
        }

        /// <summary>
        /// Writes the current settings to path with personal and session values blanked and several
        /// message flags forced on, then puts saved copies back. Saves and restores are listed by
        /// hand, so a property added to the temporary list needs its own copy and restore to leave
        /// the live settings as they were.
        /// </summary>
        public void Export(string path)
        {
            // Use a variation of 'Settings' with certain values reset and some ignored
            var tmpLogging = LoggingEnabled;
            var tmpLogPath = LogFilePath;
            var tmpShowCompatibilityModeMessage = ShowCompatibilityModeMessage;
            var tmpShowAutoFiltersMessage = ShowAutoFiltersMessage;
            var tmpShowUnsavedPublish = ShowUnsavedPublishConfirmationButton;
            var tmpShowPublishProgress = ShowPublishProgressMessage;
            var tmpO365EMail = Office365EmailAddress;
            var tmpO365TenantId = Office365TenantId;
            var tmpIdentityToken = IdentityToken;
            var tmpRefreshToken = RefreshToken;
            var tmpLastUpdateSkipped = LastUpdateSkipped;
            var tmpSoftwareUpdate = IsSoftwareUpdateEnabled;
            var tmpEnablePreCacheJoins = EnablePreCacheJoins;
            var tmpLastInstallTime = LastInstallTimeOADate;

            // temporarily set values for the export
            LoggingEnabled = false;
            RunInActiveWorksheet = true;
            RunInNewWorksheet = false;
            DoNotShowAIReportAssistEndOfTrialMessage = false;
            ShowRibbonModifiedNotification = false;
            LogFilePath = String.Empty;
            ShowCompatibilityModeMessage = true;
            ShowAutoFiltersMessage = true;
            ShowUnsavedPublishConfirmationButton = true;
            ShowPublishProgressMessage = true;
            Office365EmailAddress = String.Empty;
            Office365TenantId = String.Empty;
            IdentityToken = String.Empty;
            RefreshToken = String.Empty;
            LastUpdateSkipped = String.Empty;
            IsSoftwareUpdateEnabled = true;

            // export the settings
            Serializer.Serialize(path, this);

            // put values back
            LoggingEnabled = tmpLogging ;
            LogFilePath = tmpLogPath;
            ShowCompatibilityModeMessage = tmpShowCompatibilityModeMessage;
            ShowAutoFiltersMessage = tmpShowAutoFiltersMessage;
            ShowUnsavedPublishConfirmationButton = tmpShowUnsavedPublish;
            ShowPublishProgressMessage = tmpShowPublishProgress;
            Office365EmailAddress = tmpO365EMail;
            Office365TenantId = tmpO365TenantId;
            IdentityToken = tmpIdentityToken;
            RefreshToken = tmpRefreshToken;
            LastUpdateSkipped = tmpLastUpdateSkipped;
            IsSoftwareUpdateEnabled = tmpSoftwareUpdate;
            EnablePreCacheJoins = tmpEnablePreCacheJoins;
            LastInstallTimeOADate = tmpLastInstallTime;
        }

        /// <summary>
        /// Returns the shared instance's culture whichever object it is called on, including the
        /// snapshot clone.
        /// </summary>
        public string GetUICulture()
        {
            return Instance.UICulture;
        }

        /// <summary>
        /// True only when centralized settings are on, a server name is set, the port lies in 1 to
        /// 65535 and no connection error has been recorded in this session. For example, port 0 or
        /// 70000 gives false even with a server name.
        /// </summary>
        public bool ConfigurationServiceIsConfigured()
        {
            return UseCentralizedSettings && !string.IsNullOrEmpty(ConfigurationServiceServer) && ConfigurationServicePort > 0 && ConfigurationServicePort <= 65535 && !ConfigurationServiceConnectionError;
        }

        /// <summary>
        /// Each RibbonItems value is used as a bit in a long mask. With a mask of 5 (binary 101),
        /// an item whose value is 4 is visible and one whose value is 2 is not.
        /// </summary>
        public bool IsRibbonItemVisible(RibbonItems item)
        {
            return (RibbonItemVisibility & (long)item) != 0;
        }

        /// <summary>
        /// Sets the item's bit; an item that is already visible stays as it is.
        /// </summary>
        public void ShowRibbonItem(RibbonItems item)
        {
            RibbonItemVisibility |= (long)item;
        }

        /// <summary>
        /// Clears the item's bit; with mask 5 and an item value of 4 the mask becomes 1.
        /// </summary>
        public void HideRibbonItem(RibbonItems item)
        {
            RibbonItemVisibility &= ~(long)item;
        }

        /// <summary>
        /// Both conditions must hold. SendUsageStatistics defaults to true, so on a fresh profile
        /// the agreement-shown flag is what decides.
        /// </summary>
        public bool IsCeipEnabled()
        {
            return CEIPAgreementHasBeenShown && SendUsageStatistics;
        }

        /// <summary>
        /// Records whether this is a platform install, together with the environment's latest
        /// install time as an OLE date. With no settings file both come from the environment. With
        /// a file, the file is read over the current values first, and then both are filled when no
        /// install time is stored (0), or refreshed only when the environment reports a later
        /// install than the stored one. Nothing is saved here.
        /// </summary>
        public void SetPlatformSettings()
        {
            bool isPlatform;
            DateTime currentInstallTime;
            if (!JetSettings.SettingsExist)
            {
                Platform = EnvironmentUtility.TryGetPlatform(out isPlatform) && isPlatform;
                // A failed install-time lookup is stored as DateTime.MinValue converted to an OLE
                // date.
                LastInstallTimeOADate = EnvironmentUtility.TryGetLastInstallTime(out currentInstallTime) ? currentInstallTime.ToOADate() : DateTime.MinValue.ToOADate();
            }
            else
            {
                Serializer.Deserialize(JetSettings.GetSettingsFilePath(), this);
                // A stored value of 0 means no install time was ever recorded, so both values are
                // taken from the environment unconditionally.
                if (LastInstallTimeOADate == 0)
                {
                    var isPlatformNow = EnvironmentUtility.TryGetPlatform(out isPlatform) && isPlatform;
                    Platform = isPlatformNow;
                    LastInstallTimeOADate = EnvironmentUtility.TryGetLastInstallTime(out currentInstallTime) ? currentInstallTime.ToOADate() : DateTime.MinValue.ToOADate();
                }
                else
                {
                    var lastInstallTime = DateTime.FromOADate(LastInstallTimeOADate);

                    var isPlatformNow = EnvironmentUtility.TryGetPlatform(out isPlatform) && isPlatform;
                    // If the environment lookup fails or the install is not newer, Platform and
                    // the stored time keep the values read from the file.
                    if (EnvironmentUtility.TryGetLastInstallTime(out currentInstallTime) && lastInstallTime < currentInstallTime)
                    {
                        Platform = isPlatformNow;
                        LastInstallTimeOADate = currentInstallTime.ToOADate();
                    }
                }
            }
        }

        /// <summary>
        /// Requires the exact same runtime type, then compares the listed members one by one. Save
        /// relies on this to tell whether the shared object changed since the snapshot, so a
        /// setting added to the class but not to this list will not trigger a write when only that
        /// setting changes.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (JetSettings)obj;
            return LoggingEnabled == other.LoggingEnabled
                && RunInActiveWorksheet == other.RunInActiveWorksheet
                && RunInNewWorksheet == other.RunInNewWorksheet
                && DoNotShowAIReportAssistEndOfTrialMessage == other.DoNotShowAIReportAssistEndOfTrialMessage
                && ShowRibbonModifiedNotification == other.ShowRibbonModifiedNotification
                && ShowUnsavedPublishConfirmationButton == other.ShowUnsavedPublishConfirmationButton
                && LogFilePath == other.LogFilePath
                && ShowDataSourcesInToolbar == other.ShowDataSourcesInToolbar
                && UseCentralizedSettings == other.UseCentralizedSettings
                && UseBelroTiaOnlineSettings == other.UseBelroTiaOnlineSettings
                && ConfigurationServiceServer == other.ConfigurationServiceServer
                && ConfigurationServicePort == other.ConfigurationServicePort
                && SimulationMode == other.SimulationMode
                && ExpressModeDataSourceName == other.ExpressModeDataSourceName
                && ElevateScheduler == other.ElevateScheduler
                && AutoDebug == other.AutoDebug
                && LookupValueLimit == other.LookupValueLimit
                && LookupScanLimit == other.LookupScanLimit
                && BrowserTableFieldFormat == other.BrowserTableFieldFormat
                && UICulture == other.UICulture
                && PreservePageBreaks == other.PreservePageBreaks
                && PreserveConditionalFormatting == other.PreserveConditionalFormatting
                && SmtpServer == other.SmtpServer
                && SmtpPort == other.SmtpPort
                && SmtpUserName == other.SmtpUserName
                && M365SenderEmail == other.M365SenderEmail
                && M365ClientID == other.M365ClientID
                && M365AccountID == other.M365AccountID
                && M365TenantID == other.M365TenantID
                && EmailMethod == other.EmailMethod
                && SmtpPassword == other.SmtpPassword
                && SmtpFrom == other.SmtpFrom
                && UseSsl == other.UseSsl
                && UseSoapEnabled == other.UseSoapEnabled
                && UseOdataEnabled == other.UseOdataEnabled
                && SmtpTimeout.HasValue == other.SmtpTimeout.HasValue
                && SmtpTimeout == other.SmtpTimeout
                && ShowCompatibilityModeMessage == other.ShowCompatibilityModeMessage
                && ShowAutoFiltersMessage == other.ShowAutoFiltersMessage
                && AlwaysRemoveAutoFilters == other.AlwaysRemoveAutoFilters
                && OutlookProfile == other.OutlookProfile
                && SnippetDirectory == other.SnippetDirectory
                && NFValueReplicationEnabled == other.NFValueReplicationEnabled
                && EnablePreCacheJoins == other.EnablePreCacheJoins
                && SendUsageStatistics == other.SendUsageStatistics
                && CEIPAgreementHasBeenShown == other.CEIPAgreementHasBeenShown
                && LastDayLicensingActivationShown == other.LastDayLicensingActivationShown
                && ConfigurationServiceConnectionError == other.ConfigurationServiceConnectionError
                && CacheFunctionResults == other.CacheFunctionResults
                && EnableCalculationWhenRestoringFormulas == other.EnableCalculationWhenRestoringFormulas
                && ActivateViaServiceTier == other.ActivateViaServiceTier
                && RibbonItemVisibility == other.RibbonItemVisibility
                && NewDefaultRibbonItems == other.NewDefaultRibbonItems
                && LastOpenedOADate == other.LastOpenedOADate
                && CEIPUserId == other.CEIPUserId
                && ShowPublishProgressMessage == other.ShowPublishProgressMessage
                && ShowOverwriteSnippetMessage == other.ShowOverwriteSnippetMessage
                && AlwaysOverwriteDataWithSnippet == other.AlwaysOverwriteDataWithSnippet
                && ForceSynchronousTokenUpdate == other.ForceSynchronousTokenUpdate
                && JfxRibbon == other.JfxRibbon
                && RunRibbon == other.RunRibbon
                && HasRegisteredExpress == other.HasRegisteredExpress
                && LastOpenedDate == other.LastOpenedDate
                && IsFirstRun == other.IsFirstRun
                && ReferenceEquals(Serializer, other.Serializer)
                && LastInstallTime == other.LastInstallTime
                && LastInstalledServiceTierHost == other.LastInstalledServiceTierHost
                && LastInstalledServiceTierPort == other.LastInstalledServiceTierPort
                && Office365EmailAddress == other.Office365EmailAddress
                && Office365TenantId == other.Office365TenantId
                && JetHubUri == other.JetHubUri
                && UseWindowsAuth == other.UseWindowsAuth
                && IdentityToken == other.IdentityToken
                && RefreshToken == other.RefreshToken
                && LastUpdateSkipped == other.LastUpdateSkipped
                && IsSoftwareUpdateEnabled == other.IsSoftwareUpdateEnabled
                && EnableMultithreadedCalculation == other.EnableMultithreadedCalculation
                && Platform == other.Platform
                && EnableCacheTablesForBusinessCentral == other.EnableCacheTablesForBusinessCentral
                && LastInstallTimeOADate == other.LastInstallTimeOADate
                && EnableNoCalcAsDefault == other.EnableNoCalcAsDefault;
        }

        /// <summary>
        /// Adds the member hashes inside unchecked so that overflow wraps instead of throwing. Int
        /// settings are added directly and null strings count as 0. Because addition is used, the
        /// order of the members does not change the result.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return LoggingEnabled.GetHashCode() + RunInActiveWorksheet.GetHashCode() + RunInNewWorksheet.GetHashCode()
                    + DoNotShowAIReportAssistEndOfTrialMessage.GetHashCode() + ShowRibbonModifiedNotification.GetHashCode() + ShowUnsavedPublishConfirmationButton.GetHashCode()
                    + (LogFilePath != null ? LogFilePath.GetHashCode() : 0)
                    + ShowDataSourcesInToolbar.GetHashCode() + UseCentralizedSettings.GetHashCode() + UseBelroTiaOnlineSettings.GetHashCode()
                    + (ConfigurationServiceServer != null ? ConfigurationServiceServer.GetHashCode() : 0)
                    + ConfigurationServicePort + SimulationMode.GetHashCode()
                    + (ExpressModeDataSourceName != null ? ExpressModeDataSourceName.GetHashCode() : 0)
                    + AutoDebug.GetHashCode() + LookupValueLimit + LookupScanLimit + BrowserTableFieldFormat.GetHashCode()
                    + (UICulture != null ? UICulture.GetHashCode() : 0)
                    + PreservePageBreaks.GetHashCode() + PreserveConditionalFormatting.GetHashCode()
                    + (SmtpServer != null ? SmtpServer.GetHashCode() : 0)
                    + SmtpPort.GetHashCode()
                    + (SmtpUserName != null ? SmtpUserName.GetHashCode() : 0)
                    + (SmtpPassword != null ? SmtpPassword.GetHashCode() : 0)
                    + (SmtpFrom != null ? SmtpFrom.GetHashCode() : 0)
                    + UseSsl.GetHashCode()
                    + (M365SenderEmail != null ? M365SenderEmail.GetHashCode() : 0)
                    + (M365ClientID != null ? M365ClientID.GetHashCode() : 0)
                    + (M365TenantID != null ? M365TenantID.GetHashCode() : 0)
                    + (M365AccountID != null ? M365AccountID.GetHashCode() : 0)
                    + EmailMethod.GetHashCode() + UseSoapEnabled.GetHashCode() + UseOdataEnabled.GetHashCode() + SmtpTimeout.GetHashCode()
                    + ShowCompatibilityModeMessage.GetHashCode() + ShowAutoFiltersMessage.GetHashCode() + AlwaysRemoveAutoFilters.GetHashCode()
                    + (OutlookProfile != null ? OutlookProfile.GetHashCode() : 0)
                    + (SnippetDirectory != null ? SnippetDirectory.GetHashCode() : 0)
                    + NFValueReplicationEnabled.GetHashCode() + EnablePreCacheJoins.GetHashCode() + SendUsageStatistics.GetHashCode() + CEIPAgreementHasBeenShown.GetHashCode()
                    + LastDayLicensingActivationShown.GetHashCode() + ConfigurationServiceConnectionError.GetHashCode() + CacheFunctionResults.GetHashCode()
                    + EnableCalculationWhenRestoringFormulas.GetHashCode() + ActivateViaServiceTier.GetHashCode() + RibbonItemVisibility.GetHashCode()
                    + NewDefaultRibbonItems.GetHashCode() + LastOpenedOADate.GetHashCode() + CEIPUserId.GetHashCode() + ShowPublishProgressMessage.GetHashCode()
                    + ShowOverwriteSnippetMessage.GetHashCode() + AlwaysOverwriteDataWithSnippet.GetHashCode() + ForceSynchronousTokenUpdate.GetHashCode()
                    + JfxRibbon.GetHashCode() + RunRibbon.GetHashCode() + HasRegisteredExpress.GetHashCode() + LastOpenedDate.GetHashCode() + IsFirstRun.GetHashCode()
                    + (Serializer == null ? 0 : Serializer.GetHashCode())
                    + LastInstallTime.GetHashCode()
                    + (LastInstalledServiceTierHost != null ? LastInstalledServiceTierHost.GetHashCode() : 0)
                    + LastInstalledServiceTierPort.GetHashCode()
                    + (Office365EmailAddress != null ? Office365EmailAddress.GetHashCode() : 0)
                    + (Office365TenantId != null ? Office365TenantId.GetHashCode() : 0)
                    + (JetHubUri != null ? JetHubUri.GetHashCode() : 0)
                    + UseWindowsAuth.GetHashCode() + LastInstallTimeOADate.GetHashCode()
                    + (IdentityToken != null ? IdentityToken.GetHashCode() : 0)
                    + (RefreshToken != null ? RefreshToken.GetHashCode() : 0)
                    + (LastUpdateSkipped != null ? LastUpdateSkipped.GetHashCode() : 0)
                    + IsSoftwareUpdateEnabled.GetHashCode() + EnableMultithreadedCalculation.GetHashCode() + Platform.GetHashCode()
                    + EnableCacheTablesForBusinessCentral.GetHashCode() + EnableNoCalcAsDefault.GetHashCode();
            }
        }
        #endregion

        #region Private Properties

        /// <summary>
        /// Snapshot taken at the end of Reload; it stays null until the first Reload has finished.
        /// </summary>
        JetSettings OriginalSettings { get; set; }

        #endregion

        #region Setting Properties

        /// <summary>
        /// [Serialize] marks the properties that JetXmlSerializer reads from and writes to the
        /// settings file.
        /// </summary>
        [Serialize]
        public bool LoggingEnabled { get; set; }

        /// <summary>
        /// Defines the default location of output when running a report
        /// </summary> 
        [Serialize]
        public bool RunInActiveWorksheet { get; set; }
        
        /// <summary>
        /// Defines the default location of output when running a report
        /// </summary> 
        [Serialize]
        public bool RunInNewWorksheet { get; set; }

        [Serialize]
        public bool DoNotShowAIReportAssistEndOfTrialMessage { get; set; }
        
        [Serialize]
        public bool Login { get; set; }

        [Serialize]
        public bool ShowRibbonModifiedNotification { get; set; }

        [Serialize]
        public bool ShowUnsavedPublishConfirmationButton { get; set; }

        [Serialize]
        public string LogFilePath { get; set; }

        [Serialize]
        public bool ShowDataSourcesInToolbar { get; set; }

        /// <summary>
        /// Backing field; the getter may overwrite it depending on the product edition and the
        /// disable-local-profile lookup.
        /// </summary>
        bool useCentralizedSettings;
        [Serialize]
        public bool UseCentralizedSettings
        {
            get
            {
                // Express and Financials editions always report false and also store false,
                // whatever was set or loaded before.
                if (ProductManager.Instance.IsExpress || ProductManager.Instance.IsTelrirexFinancials)
                {
                    useCentralizedSettings = false;
                }
                else if (!myDisableLocalProfileSettingExists.HasValue)
                {
                    bool disableLocalProfileAccess;
                    // The lookup runs once per cache reset, and centralized settings are forced on
                    // only when the value exists and is true. Later reads just return the field,
                    // so a setter call made after that point wins.
                    myDisableLocalProfileSettingExists = EnvironmentUtility.TryGetDisableLocal(out disableLocalProfileAccess);
                    if (disableLocalProfileAccess && myDisableLocalProfileSettingExists.Value)
                    {
                        useCentralizedSettings = true;
                    }
                }
                return useCentralizedSettings;
            }
            set { useCentralizedSettings = value; }
                
        }

        [Serialize]
        public bool UseBelroTiaOnlineSettings { get; set; } 

        [Serialize]
        public string ConfigurationServiceServer { get; set; }

        /// <summary>
        /// The configuration service port.
        /// The default is 7090.
        /// </summary>
        [Serialize]
        public int ConfigurationServicePort { get; set; }

        /// <summary>
        /// Older files stored a bool named SimulateViewer. The Upgrade attribute names
        /// ConvertSimulationMode, which maps false to None and true to Viewer.
        /// </summary>
        [Serialize]
        [Upgrade("SimulateViewer", typeof(bool), false ,"ConvertSimulationMode")]
        public SimulationMode SimulationMode { get; set; }

        [Serialize]
        public string ExpressModeDataSourceName { get; set; }

        [Serialize]
        public bool ElevateScheduler { get; set; }

        [Serialize]
        public bool AutoDebug { get; set; }
            
        [Serialize]
        public int LookupValueLimit { get; set; }

        [Serialize]
        public int LookupScanLimit { get; set; }

        [Serialize]
        public BrowserTableFieldFormat BrowserTableFieldFormat { get; set; }

        [Serialize]
        public string UICulture { get; set; }

        [Serialize]
        public bool PreservePageBreaks { get; set; }

        [Serialize]
        public bool PreserveConditionalFormatting { get; set; }

        [Serialize]
        public string SmtpServer { get; set; }

        /// <summary>
        /// Null means no port is configured; LoadDefaultValues starts it as null.
        /// </summary>
        [Serialize]
        public int? SmtpPort { get; set; }

        [Serialize]
        public string SmtpUserName { get; set; }

        /// <summary>
        /// [Encrypt] is applied to the secrets and identifiers kept in the file: this password, the
        /// Office 365 address and tenant id, and both tokens.
        /// </summary>
        [Serialize]
		[Encrypt]
		public string SmtpPassword { get; set; }

        [Serialize]
        public string SmtpFrom { get; set; }

        [Serialize]
        public string M365SenderEmail { get; set; }

        [Serialize]
        public string M365ClientID { get; set; }

        [Serialize]
        public string M365TenantID { get; set; }

        [Serialize]
        public string M365AccountID { get; set; }

        [Serialize]
        public EmailConfiguration.EmailMethod EmailMethod { get; set; }

        [Serialize]
        public bool UseSsl { get; set; }

        [Serialize]
        public bool UseSoapEnabled { get; set; }

        [Serialize]
        public bool UseOdataEnabled { get; set; }

        /// <summary>
        /// Null means no timeout is configured; the HasValue check in Equals and the nullable
        /// comparison treat two nulls as equal.
        /// </summary>
        [Serialize]
        public int? SmtpTimeout { get; set; }

        [Serialize]
        public bool ShowCompatibilityModeMessage { get; set; }

        [Serialize]
        public bool ShowAutoFiltersMessage { get; set; }

        [Serialize]
        public bool AlwaysRemoveAutoFilters { get; set; }

        [Serialize]
        public string OutlookProfile { get; set; }

        [Serialize]
        public string SnippetDirectory
        {
            get
            {
                // A null or empty value falls back to the snippet folder inside the user's
                // personal Documents folder. That path is then stored, so after the first read the
                // property holds a full path.
                if (string.IsNullOrEmpty(mySnippetDirectory))
                {
                    mySnippetDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    mySnippetDirectory = Path.Combine(mySnippetDirectory, JetSettings.SnippetFoldername);
                }
                return mySnippetDirectory;
            }
            set
            {
                mySnippetDirectory = value;
            }
        }

        [Serialize]
        public bool NFValueReplicationEnabled { get; set; }

        [Serialize]
        public bool EnablePreCacheJoins { get; set; }

        [Serialize]
        public bool SendUsageStatistics { get; set; }

        [Serialize]
        public bool CEIPAgreementHasBeenShown { get; set; }

        [Serialize]
        public int LastDayLicensingActivationShown { get; set; }

        /// <summary>
        /// Not marked [Serialize], so it lasts only for the session; a true value makes
        /// ConfigurationServiceIsConfigured return false.
        /// </summary>
        public bool ConfigurationServiceConnectionError { get; set; }
        /// <summary>
        /// Session-only flag with no [Serialize] attribute, so it is not read from or written to
        /// the file.
        /// </summary>
        public bool ServiceTierAuthenticationError { get; set; }

        [Serialize]
        public bool CacheFunctionResults { get; set; }

        [Serialize]
        public bool EnableCalculationWhenRestoringFormulas { get; set; }

        [Serialize]
        public bool EnableMultithreadedCalculation { get; set; }

        [Serialize]
        public bool ActivateViaServiceTier { get; set; }

        /// <summary>
        /// Bit mask of visible ribbon items, read and changed through IsRibbonItemVisible,
        /// ShowRibbonItem and HideRibbonItem.
        /// </summary>
        [Serialize]
        public long RibbonItemVisibility { get; set; }

        /// <summary>
        /// Bit mask of new-default items already applied; EnableNewDefaultRibbonItems uses it so
        /// that each such item is shown at most once.
        /// </summary>
        [Serialize]
        public long NewDefaultRibbonItems { get; set; }

        /// <summary>
        /// Stored as an OLE Automation date; LastOpenedDate is the DateTime view of it.
        /// </summary>
        [Serialize]
        public double LastOpenedOADate { get; set; }

        public DateTime LastOpenedDate 
        {
            get
            {
                var lastOpenedTime = DateTime.MinValue;
                // DateTime.FromOADate throws for values outside its supported range, and such a
                // stored value reads as DateTime.MinValue instead.
                try { lastOpenedTime = DateTime.FromOADate(LastOpenedOADate); } catch { }
                return lastOpenedTime;
            }
            set { LastOpenedOADate = value.ToOADate();}
        }

        public bool IsFirstRun
        {
            // Compares the environment install time captured by LoadDefaultValues with the
            // last-opened date; an install newer than the last open counts as a first run.
            get { return LastInstallTime > LastOpenedDate; }
        }

        public bool IsPlatformUpdateRequired
        {
            get
            {
                DateTime installTime;
                // Reads the shared instance, not this object. True when the environment reports an
                // install later than the stored one, or when no install time is stored (0).
                return (EnvironmentUtility.TryGetLastInstallTime(out installTime) && DateTime.FromOADate(JetSettings.Instance.LastInstallTimeOADate) < installTime) || JetSettings.Instance.LastInstallTimeOADate == 0;
            }
        }

        [Serialize]
        public Guid CEIPUserId { get; set; }

        [Serialize]
        public bool ShowPublishProgressMessage { get; set; }

        [Serialize]
        public bool ShowOverwriteSnippetMessage { get; set; }

        [Serialize]
        public bool AlwaysOverwriteDataWithSnippet { get; set; }

        [Serialize]
        public bool ForceSynchronousTokenUpdate { get; set; }

        [Serialize]
        public RibbonButtonMode JfxRibbon { get; set; }

        [Serialize]
        public RibbonButtonMode RunRibbon { get; set; }

        [Serialize]
        public bool HasRegisteredExpress { get; set; }

        /// <summary>
        /// True before LoadDefaultValues runs. LoadDefaultValues keeps the current value when the
        /// configured authentication type cannot be parsed.
        /// </summary>
        [Serialize]
        public bool UseWindowsAuth { get; set; } = true;

        [Serialize]
        [Encrypt]
        public string Office365EmailAddress { get; set; }

        [Serialize]
        [Encrypt]
        public string Office365TenantId { get; set; }

        [Serialize]
        public string LastUpdateSkipped { get; set; }

        [Serialize]
        public bool IsSoftwareUpdateEnabled { get; set; }

        [Serialize]
        public string ExpressRegistrationEnglishUrl { get; set; }

        [Serialize]
        public string ExpressRegistrationNonEnglishUrl { get; set; }

        [Serialize]
        public string AlternateAutomaticDownloadUrls { get; set; }

        [Serialize]
        public string JetHubUri { get; set; }

        [Serialize]
        [Encrypt]
        public string RefreshToken { get; set; }

        [Serialize]
        [Encrypt]
        public string IdentityToken { get; set; }

        [Serialize]
        public bool Platform { get; set; }

        [Serialize]
        public bool EnableCacheTablesForBusinessCentral { get; set; }

        /// <summary>
        /// OLE date of the last recorded install. 0 means none was recorded, which
        /// SetPlatformSettings and IsPlatformUpdateRequired treat as needing a refresh.
        /// </summary>
        [Serialize]
        public double LastInstallTimeOADate { get; set; }

        [Serialize]
        public bool EnableNoCalcAsDefault { get; set; }

        /// <summary>
        /// Not marked [Serialize]; LoadDefaultValues resets it to false on each load.
        /// </summary>
        public bool NoCalcValueChanged { get; set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// Created on first use and then reused for every read and write of this object.
        /// </summary>
        private JetXmlSerializer Serializer
        {
            get
            {
                return mySerializer ?? (mySerializer = new JetXmlSerializer());
            }
        }

        /// <summary>
        /// Indicates the time of the latest platform install.
        /// </summary>
        private DateTime LastInstallTime { get; set; }
        
        /// <summary>
        /// Indicates the hostname of the service tier that was active when the latest platform install happened.
        /// </summary>
        private string LastInstalledServiceTierHost { get; set; }

        /// <summary>
        /// Indicates the port of the service tier that was active when the latest platform install happened.
        /// </summary>
        private int LastInstalledServiceTierPort { get; set; }


        /// <summary>
        /// Indicates the Jet Hub URL that was active when the latest platform install happened.
        /// </summary>
        private string LastInstalledJetHubUrl { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Private, so objects come only from Instance. Defaults are loaded here and then again by
        /// Reload.
        /// </summary>
        private JetSettings()
        {
            LoadDefaultValues();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the application data folder when it is missing, so callers can write to the
        /// returned path directly.
        /// </summary>
        public static string GetSettingsFilePath()
        {
            var appDataPath = EnvironmentUtility.ApplicationDataPath;
            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }
            return Path.Combine(appDataPath, JetSettings.JetSettingsFilename);
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Resets each listed setting to its default, some of them taken from the environment:
        /// service tier host and port, hub URL, authentication type, install time and platform
        /// flag. It also captures the environment's service tier and hub values into the
        /// LastInstalled* properties, which OverwriteServiceTierConnectionInformationFromRegistry
        /// uses after the file has overwritten the public ones.
        /// </summary>
        void LoadDefaultValues()
        {
            AlwaysRemoveAutoFilters = true;
            AutoDebug = true;
            BrowserTableFieldFormat = BrowserTableFieldFormat.Name;
            LogFilePath = string.Empty;
            LoggingEnabled = false;
            RunInActiveWorksheet = true;
            RunInNewWorksheet = false;
            DoNotShowAIReportAssistEndOfTrialMessage = false;
            ShowRibbonModifiedNotification = false;
            LookupScanLimit = 1000;
            LookupValueLimit = 100;
            NFValueReplicationEnabled = true;
            OutlookProfile = String.Empty;
            PreserveConditionalFormatting = false;
            PreservePageBreaks = false;
            ShowAutoFiltersMessage = true;
            ShowCompatibilityModeMessage = true;
            ShowDataSourcesInToolbar = true;
            ShowUnsavedPublishConfirmationButton = true;
            ShowPublishProgressMessage = true;
            SimulationMode = SimulationMode.None;
            ExpressModeDataSourceName = String.Empty;
            SmtpFrom = String.Empty;
            SmtpPassword = String.Empty;
            SmtpPort = null;
            SmtpServer = String.Empty;
            SmtpUserName = String.Empty;
            SnippetDirectory = String.Empty;
            UICulture = String.Empty;
            UseCentralizedSettings = false;
            UseBelroTiaOnlineSettings = false;
            UseSsl = true;
            M365SenderEmail = string.Empty;
            M365ClientID = string.Empty;
            M365TenantID = string.Empty;
            M365AccountID = string.Empty;
            EmailMethod = default(EmailConfiguration.EmailMethod);
            UseSoapEnabled = true;
            UseOdataEnabled = false;
            SmtpTimeout = null;
            SendUsageStatistics = true;
            CEIPAgreementHasBeenShown = false;
            CacheFunctionResults = true;
            EnableCalculationWhenRestoringFormulas = true;
            EnableMultithreadedCalculation = true;
            EnablePreCacheJoins = true;
            ElevateScheduler = true;
            ActivateViaServiceTier = false;
            // Both ribbon masks start from RibbonInfo, so without a file every item in the
            // new-default mask already counts as applied.
            RibbonItemVisibility = RibbonInfo.ItemsShownByDefault;
            NewDefaultRibbonItems = RibbonInfo.NewDefaultItems;
            LastOpenedOADate = DateTime.MinValue.ToOADate();
            // A new random id on each load; Import puts back the id that was held before it ran.
            CEIPUserId = Guid.NewGuid();
            Office365EmailAddress = String.Empty;
            Office365TenantId = String.Empty;
            ForceSynchronousTokenUpdate = false;
            // Clears the cache so UseCentralizedSettings queries the disable-local-profile value
            // again.
            myDisableLocalProfileSettingExists = null;
            bool hasHost = false;

            string tmpServiceTierHost;
            if (EnvironmentUtility.TryGetServiceTierHost(out tmpServiceTierHost))
            {
                ConfigurationServiceServer = tmpServiceTierHost;
                hasHost = true;
                JetLogger.Instance.Log(() => "The name of server where jet configuration service exist: " + ConfigurationServiceServer);
            }
            else
            {
                ConfigurationServiceServer = string.Empty;
            }

            int tmpServiceTierPort;
            // Falls back to port 7090 when the environment provides none.
            ConfigurationServicePort = EnvironmentUtility.TryGetServiceTierPort(out tmpServiceTierPort) ? tmpServiceTierPort : 7090;

            // A host provided by the environment turns centralized settings on, though the getter
            // still reports false in Express and Financials.
            if (hasHost)
            {
                UseCentralizedSettings = true;
            }

            string tmpJetHubUri;
            JetHubUri = EnvironmentUtility.TryGetTelrirexHubUrl(out tmpJetHubUri) ? tmpJetHubUri : string.Empty;
            string tmpAuthenticationType;
            if (EnvironmentUtility.TryGetAuthenticationType(out tmpAuthenticationType))
            {
                ServiceAuthenticationType authType;
                // An authentication type that cannot be parsed leaves UseWindowsAuth unchanged;
                // only a missing one forces it to true.
                if (Enum.TryParse(tmpAuthenticationType, out authType))
                {
                    UseWindowsAuth = authType == ServiceAuthenticationType.Windows;
                }
            }
            else
            {
                UseWindowsAuth = true;
            }
            LastInstallTimeOADate = 0;
            DateTime lastInstallDateTime;
            // When the environment reports an install time, its service tier and hub values are
            // captured so they can be restored on a first run. Otherwise LastInstallTime is
            // MinValue, and IsFirstRun stays false because no date is earlier than MinValue.
            if (EnvironmentUtility.TryGetLastInstallTime(out lastInstallDateTime))
            {
                LastInstallTime = lastInstallDateTime;
                LastInstallTimeOADate = DateTime.MinValue.ToOADate();
                LastInstalledServiceTierHost = ConfigurationServiceServer;
                LastInstalledServiceTierPort = ConfigurationServicePort;
                LastInstalledJetHubUrl = JetHubUri;
                JetLogger.Instance.Log(() => string.Format("The last install time: {0}", LastInstallTime));
                JetLogger.Instance.Log(() => "The last installed service tier host: " + LastInstalledServiceTierHost);
                JetLogger.Instance.Log(() => string.Format("The last installed service tier port: {0}", LastInstalledServiceTierPort));
                JetLogger.Instance.Log(() => "The last installed Jet Hub Url: " + (LastInstalledJetHubUrl ?? "N/A"));
            }
            else
            {
                LastInstallTime = DateTime.MinValue;
                JetLogger.Instance.Log(() => string.Format("The last install time: {0}", LastInstallTime));
            }

            ShowOverwriteSnippetMessage = true;
            AlwaysOverwriteDataWithSnippet = false;
            // Financials editions, real or simulated, default both ribbon groups to large buttons;
            // all others use split buttons.
            JfxRibbon = (ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials)?RibbonButtonMode.LargeButtons:RibbonButtonMode.SplitButton;
            RunRibbon = (ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials)?RibbonButtonMode.LargeButtons:RibbonButtonMode.SplitButton;

            HasRegisteredExpress = false;
            IdentityToken = string.Empty;
            RefreshToken = string.Empty;
            LastUpdateSkipped = string.Empty;
            IsSoftwareUpdateEnabled = true;
            bool platform;
            Platform = EnvironmentUtility.TryGetPlatform(out platform) && platform;
            EnableCacheTablesForBusinessCentral = true;

            EnableNoCalcAsDefault = false;
            NoCalcValueChanged = false;
        }

        /// <summary>
        /// Express only: hides the Financials, options, snippet, pivot, upload, Word export and Jfx
        /// items, shows the Jfx items again during an active trial, and always shows the browser,
        /// wizard, schedule and batch wizard items.
        /// </summary>
        void SetRequiredExpressSettings()
        {
            if (ProductManager.Instance.IsExpress)
            {
                SimulationMode = SimulationMode.None;
                HideRibbonItem(RibbonItems.Financials);
                HideRibbonItem(RibbonItems.ReportOptions);
                HideRibbonItem(RibbonItems.Snippets);
                HideRibbonItem(RibbonItems.PivotTable);
                HideRibbonItem(RibbonItems.Upload);
                HideRibbonItem(RibbonItems.ExportToWord);
                HideRibbonItem(RibbonItems.JfxNL);
                HideRibbonItem(RibbonItems.JfxNF);
                HideRibbonItem(RibbonItems.JfxNP);

                if (ProductManager.Instance.TrialType == TrialType.ActiveTrial)
                {
                    ShowRibbonItem(RibbonItems.JfxNL);
                    ShowRibbonItem(RibbonItems.JfxNF);
                    ShowRibbonItem(RibbonItems.JfxNP);
                }

                ShowRibbonItem(RibbonItems.Browser);
                ShowRibbonItem(RibbonItems.ReportWizard);
                ShowRibbonItem(RibbonItems.Schedule);
                ShowRibbonItem(RibbonItems.BatchReportWizard);
            }
        }

        object ConvertSimulationMode(object previousValue)
        {
            // Unboxes the old value as bool, so a null or non-bool value throws instead of
            // converting.
            return (bool)previousValue == false ? SimulationMode.None : SimulationMode.Viewer;
        }

        /// <summary>
        /// Goes through each RibbonItems value and applies the ones whose bit is set in
        /// RibbonInfo.NewDefaultItems. With no file, NewDefaultRibbonItems already equals that mask
        /// from LoadDefaultValues, so nothing changes; a file whose mask lacks a bit gets that item
        /// shown once.
        /// </summary>
        void EnableNewDefaultRibbonItems()
        {
            foreach (var ribbonItem in Enum.GetValues(typeof(RibbonItems)))
            {
                if ((RibbonInfo.NewDefaultItems & (long)ribbonItem) != 0)
                {
                    EnableNewDefaultRibbonItem((RibbonItems)ribbonItem);
                }
            }
        }

        void EnableNewDefaultRibbonItem(RibbonItems ribbonItem)
        {
            // The recorded bit stops the item from being shown again: once recorded, an item the
            // user hides stays hidden across reloads.
            if ((NewDefaultRibbonItems & (long)ribbonItem) == 0)
            {
                NewDefaultRibbonItems |= (long)ribbonItem;
                ShowRibbonItem(ribbonItem);
            }
        }

        void OverwriteServiceTierConnectionInformationFromRegistry()
        {
            // Only on a first run after a newer install: a non-blank installed host replaces the
            // loaded server and port and turns centralized settings on, and a non-empty hub URL
            // replaces JetHubUri.
            if (IsFirstRun)
            {
                if (!string.IsNullOrWhiteSpace(LastInstalledServiceTierHost))
                {
                    ConfigurationServiceServer = LastInstalledServiceTierHost;
                    ConfigurationServicePort = LastInstalledServiceTierPort;
                    UseCentralizedSettings = true;
                }

                if (!string.IsNullOrEmpty(LastInstalledJetHubUrl))
                {
                    JetHubUri = LastInstalledJetHubUrl;
                }
            }
        }

        /// <summary>
        /// Moves the settings file to Corrupt Settings.xml in the same folder, then writes a
        /// default file. An older backup is deleted first because File.Move throws when the target
        /// exists. Save writes because the original path no longer exists. The backup path is
        /// returned for the exception message.
        /// </summary>
        string ReplaceCorruptSettings()
        {
            var path = Path.Combine(EnvironmentUtility.ApplicationDataPath, "Corrupt Settings.xml");

            if (File.Exists(path))
            {
                File.Delete(path);
            }

            File.Move(GetSettingsFilePath(), path);
            LoadDefaultValues();
            Save();

            return path;
        }

        /// <summary>
        /// Logs ten settings of the shared instance as SettingEvent records under the
        /// ApplicationSettings category, each value as its ToString text.
        /// </summary>
        void SendJetSettings()
        {
            ExcelAddInTelemetryManager.Instance.Log(new Telemetry.Models.SettingEvent("ApplicationSettings", "AlwaysRemoveAutoFilters", Instance.AlwaysRemoveAutoFilters.ToString()));
            ExcelAddInTelemetryManager.Instance.Log(new Telemetry.Models.SettingEvent("ApplicationSettings", "BrowserTableFieldFormat", Instance.BrowserTableFieldFormat.ToString()));
            ExcelAddInTelemetryManager.Instance.Log(new Telemetry.Models.SettingEvent("ApplicationSettings", "CacheFunctionResults", Instance.CacheFunctionResults.ToString()));
            ExcelAddInTelemetryManager.Instance.Log(new Telemetry.Models.SettingEvent("ApplicationSettings", "EnableCalculationWhenRestoringFormulas", Instance.EnableCalculationWhenRestoringFormulas.ToString()));
            ExcelAddInTelemetryManager.Instance.Log(new Telemetry.Models.SettingEvent("ApplicationSettings", "EnableMultithreadedCalculation", Instance.EnableMultithreadedCalculation.ToString()));
            ExcelAddInTelemetryManager.Instance.Log(new Telemetry.Models.SettingEvent("ApplicationSettings", "NFValueReplicationEnabled", Instance.NFValueReplicationEnabled.ToString()));
            ExcelAddInTelemetryManager.Instance.Log(new Telemetry.Models.SettingEvent("ApplicationSettings", "EnablePreCacheJoins", Instance.EnablePreCacheJoins.ToString()));
            ExcelAddInTelemetryManager.Instance.Log(new Telemetry.Models.SettingEvent("ApplicationSettings", "UseCentralizedSettings", Instance.UseCentralizedSettings.ToString()));
            ExcelAddInTelemetryManager.Instance.Log(new Telemetry.Models.SettingEvent("ApplicationSettings", "JfxRibbon", Instance.JfxRibbon.ToString()));
            ExcelAddInTelemetryManager.Instance.Log(new Telemetry.Models.SettingEvent("ApplicationSettings", "RunRibbon", Instance.RunRibbon.ToString()));
        }
        #endregion

    }
}
