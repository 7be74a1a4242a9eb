/*
 * Keeps the program's help, download, licensing, registration and configuration addresses as
 * public string constants in one static class, so callers share a single spelling of each. Most
 * are complete addresses; a few are format strings with numbered placeholders that callers fill
 * with string.Format. The class has no state or methods, and nothing checks that two names hold
 * different text.
 */
using System.Reflection;

namespace GartaDex
{
    /// <summary>
    /// Public const members are copied into each caller when compiled, so another assembly that
    /// uses them keeps the old text until it is rebuilt.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class GoLinks
    {
        public const string BelroTiaUrl = "https://go.reportvendor.example/j365f-home";
        public const string ExpressNavResourcesPageUrl = "https://go.reportvendor.example/jetexpressnav";
        public const string ExpressGpResourcesPageUrl = "https://go.reportvendor.example/jetexpressgp";
        public const string PrivacyPolicy = "https://go.reportvendor.example/privacypolicy";
        public const string ActivationHelpUrl = "https://go.reportvendor.example/activation";
        public const string ExportToWordHelpUrl = "https://go.reportvendor.example/exporttowordhelp";
        public const string PivotTableHelpUrl = "https://go.reportvendor.example/pivottablehelp";
        public const string FeedbackUrl = "https://go.reportvendor.example/ideas";
        public const string HelpCenterUrl = "https://go.reportvendor.example/helpcenter";
        public const string ContactUsUrl = "https://go.reportvendor.example/contactus";
        public const string DownloadsUrl = "https://go.reportvendor.example/downloads";
        public const string LicenseManagementUrl = "https://go.reportvendor.example/changelicense";
        public const string JetEulaPageUrl = "https://go.reportvendor.example/eula-rev-August2022";
        public const string BuyJetFinancialsLink = "https://go.reportvendor.example/j365f-buy";
        public const string OneDriveFolderSyncLink = "https://go.reportvendor.example/onedrivesyncall";
        public const string DownloadLatestBelroTiaVersionLink = "https://go.reportvendor.example/belrotiainstallnew";
        public const string DownloadLatestJetBasicsVersionLink = "https://go.reportvendor.example/jetbasicsinstallnew";
        public const string DownloadLatestJetFinancialsVersionLink = "https://go.reportvendor.example/j365f-setup-downloadnew";
        /// <summary>
        /// In these three format links the single placeholder lies inside the fragment after "#",
        /// which browsers do not send to the server, so only the page itself sees the filled-in
        /// value.
        /// </summary>
        public const string ExpressReleaseNotesStringFormatLink = "https://go.reportvendor.example/jetexpress-releasenotes#googtrans({0})";
        public const string ProfessionalReleaseNotesStringFormatLink = "https://go.reportvendor.example/jetpro-releasenotes#googtrans({0})";
        public const string FinancialsReleaseNotesStringFormatLink = "https://go.reportvendor.example/jetfin-releasenotes#googtrans({0})";
        public const string UpdateAvailableDataSourceCompatibiltyWarningLink = "https://go.reportvendor.example/autoupdatenotif";
        public const string ReportWizardKbUrl = "https://go.reportvendor.example/reportwizard";
        public const string FilterLimitReachedLearnMoreLink = "https://go.reportvendor.example/filterlimit";
        public const string UnlockMoreFeaturesLink = "https://go.reportvendor.example/basicsunlockfeatures";
        public const string SqlNoLockLink = "https://go.reportvendor.example/sqlnolock";
        public const string SchedulerHelpUrl = "https://go.reportvendor.example/howtoaddinscheduler";
        public const string BatchReportWizardKbUrl = "https://go.reportvendor.example/batchscheduling";
        public const string SchedulerPermissionsHelpUrl = "https://go.reportvendor.example/howtoaddinschedulerpermissions";
        public const string SchedulerSheetsOutputHelpLink = "https://go.reportvendor.example/schedulersheetshelp";
        public const string JetSupportLink = "https://go.reportvendor.example/JetDocsSite";
        public const string TrainingLink = "https://go.reportvendor.example/training";
        /// <summary>
        /// ReleaseNotesLink is the Professional release-notes address without the fragment, kept as
        /// a separate constant.
        /// </summary>
        public const string ReleaseNotesLink = "https://go.reportvendor.example/jetpro-releasenotes";
        public const string JetExcelAddInInstallNotAvailableSupportLink = "https://go.reportvendor.example/JetExcelAddInInstallNotAvailable";
        public const string SoapOrOdataLink = "https://go.reportvendor.example/SoapOrOdata";

        /// <summary>
        /// RegistrationUrlEnglish takes one argument, used as the country query value.
        /// RegistrationUrlNonEnglish takes two: {0} becomes a path segment before the promo path
        /// and {1} the country value, so passing them in the wrong order swaps the path and the
        /// query.
        /// </summary>
        public const string RegistrationUrlEnglish = "https://www.softwarevendor.example/promos/in-app-registration/?country={0}";
        public const string RegistrationUrlNonEnglish = "https://www.softwarevendor.example/{0}/promos/in-app-registration/?country={1}";
        /// <summary>
        /// SubmissionSuccessUrl and CancelUrl contain no braces, so they are used as plain text
        /// with no formatting.
        /// </summary>
        public const string SubmissionSuccessUrl = "https://www.reportvendor.example/promos/in-app-registration/success/";
        public const string CancelUrl = "https://www.reportvendor.example/promos/in-app-registration/?cancel=1";
        public const string TelemetryUrlWithEmail = "https://www.reportvendor.example/promos/in-app-registration/in-app-track-analytics/?email";

        public const string SortNLFirstNLLastUrl = "https://go.reportvendor.example/SortNLFirstNLLast";

        public const string ReportsCenterInformationUrl = "https://go.reportvendor.example/ReportsCenterInfo";

        public const string SimulationModeInformationUrl = "https://go.reportvendor.example/simulationmode";

        /// <summary>
        /// These three addresses, like EPPlusCommercialLicenseKey below, are named as configuration
        /// sources rather than help pages.
        /// </summary>
        public const string JetAIEndOfTrialConfig = "https://go.reportvendor.example/jetAIEndOfTrialConfig";
        public const string JetAIAllowedReportAssistTables = "https://go.reportvendor.example/jetAIReportAssistTablesConfig";
        public const string JetAnglesSupportedConnectionsConfig = "https://go.reportvendor.example/jetAnglesSupportedConnectionsConfig";

        public const string Dynamics365ConfigUrl = "https://go.reportvendor.example/dynamics365config";

        /// <summary>
        /// GoJetUrlFormat is the short-link base with {0} after the slash; formatting it with
        /// "training" yields exactly the text of TrainingLink.
        /// </summary>
        public const string GoJetUrlFormat = "https://go.reportvendor.example/{0}";

        public const string ConnectionTypesInformationUrl = "https://go.reportvendor.example/connectiontypes";

        public const string AdminConsoleAboutUrl = "https://go.reportvendor.example/jetadminconsole";

        /// <summary>
        /// JetHelpUrl is that same base with no path, ending in the slash.
        /// </summary>
        public const string JetHelpUrl = "https://go.reportvendor.example/";

        /// <summary>
        /// BaseCustomInstallerUri has no placeholder and no trailing slash, so anything appended
        /// must supply its own separator.
        /// </summary>
        public const string BaseCustomInstallerUri = "https://go.reportvendor.example/GetCustomInstaller";

        /// <summary>
        /// These three names start lower-case but are ordinary public constants like the rest.
        /// </summary>
        public const string overviewHelpGoLink = "https://go.reportvendor.example/portaloverview";
        public const string runningReportsHelpGoLink = "https://go.reportvendor.example/webreports";
        public const string schedulerHelpGoLink = "https://go.reportvendor.example/jetwebportalscheduler";

        public const string BusinessCentralOffice365AuthLink = "https://go.reportvendor.example/bcauthorization";

        public const string LandingHelpUrl = "https://go.reportvendor.example/jetwebportallanding";
        public const string SettingsHelpUrl = "https://go.reportvendor.example/webadmin";

        public const string PardotFormHandlerUrl = "https://go.softwarevendor.example/l/563732/2019-08-08/3rzs8ln";

        public const string HubFeatureSupportArticle = "https://go.reportvendor.example/jet-web-portal-feature-support";

        public const string MacroSupportArticle = "https://go.reportvendor.example/macro-support";

        public const string telemetryConnectionInfoUrl = "https://go.reportvendor.example/AUV2connectioninfo";

        /// <summary>
        /// ReportsHelpLink holds the same text as runningReportsHelpGoLink, and SchedulerHelpLink
        /// the same as schedulerHelpGoLink; they are separate constants, so editing one leaves its
        /// twin unchanged.
        /// </summary>
        public const string ReportsHelpLink = "https://go.reportvendor.example/webreports";

        public const string SchedulerHelpLink = "https://go.reportvendor.example/jetwebportalscheduler";

        public const string DataSourcesHelpLink = "https://go.reportvendor.example/jethubdsmgmt";
        /// <summary>
        /// Despite its name, this constant holds an address, not a license key.
        /// </summary>
        public const string EPPlusCommercialLicenseKey = "https://go.reportvendor.example/jetEPPlusLicenseKeyConfig";
    }
}
