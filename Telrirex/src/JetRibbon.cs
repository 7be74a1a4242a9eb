/*
 * Answers the questions an Excel ribbon asks about each control by switching on a control tag
 * string: its label, key tip, screen tip, supertip, pressed state and enabled state. It also
 * builds the XML for the data source and company dynamic menus. Answers come from resource
 * strings, from optional arguments the caller passes, or from singletons read at call time, such
 * as ProductManager, JetSettings, JetAddIn and the Mediator. Enablement passes a data-source gate,
 * then branches to a separate table for Financials editions, then a Platform sign-in gate, then
 * per-tag rules. Shared state is the selected names, the design-mode flag and the RibbonUI used
 * for invalidation.
 */
using System;
using System.IO;
using System.Text;

using Telrirex.AI;
using Telrirex.Browser.TopHat;
using TalbeTia;
using Telrirex.Excel;
using Telrirex.Framework;
using Telrirex.Functions;
using Telrirex.Licensing;
using Telrirex.Licensing.Shared;
using Telrirex.PlatformIntegration;
using Telrirex.Services.Client;
using Telrirex.Services.Shared.Models;
using Telrirex.Settings;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Snippets;
using Telrirex.TableUI;
using Telrirex.Telemetry.Models;
using Telrirex.Drilldown;
using Telrirex.WordExport;

namespace Telrirex
{
    /// <summary>
    /// Every lookup matches the whole tag exactly and by case, through a C# string switch. A tag
    /// spelled any other way falls to the method's default: the tag itself for captions, an empty
    /// string for tips and key tips, and false for enablement and pressed state. Apart from the two
    /// selected names, the design flag and the ribbon reference, the class keeps no state, so
    /// repeated calls with the same inputs and the same singleton state give the same answers.
    /// </summary>
    class JetRibbon
    {
        /// <summary>
        /// String names for ribbon properties. The value of each constant is identical to its own
        /// name, so renaming a constant without changing its value keeps the string that is
        /// produced.
        /// </summary>
        public class Properties
        {
            public const string Caption = "Caption";
            public const string Enabled = "Enabled";
            public const string Visible = "Visible";
            public const string Tooltip = "Tooltip";
            public const string Supertip = "Supertip";
            public const string Keytip = "Keytip";
            public const string Pressed = "Pressed";
            public const string DataSourceContent = "DataSourceContent";
            public const string DataSourcePressed = "DataSourcePressed";
            public const string CompanyContent = "CompanyContent";
            public const string CompanyPressed = "CompanyPressed";
        }

        /// <summary>
        /// The Excel add-in file extension, stored in upper case and without a leading dot.
        /// </summary>
        public const string Extension = "XLAM";

        /// <summary>
        /// These are control ids, which are a separate namespace from the tag strings that the Get
        /// methods switch on. Only a few id constants also serve as case labels:
        /// DesignMenuControlId, TestConnectionControlId, SplitRunButtonControlId and
        /// SplitQuoteControlId. Changing one of those values also changes which tag matches its
        /// case, so the id and the tag must stay equal.
        /// </summary>
        public const string SplitRunButtonControlId = "SplitRun";
        public const string SplitRunLargeButtonControlId = "SplitBtnRunLarge";
        public const string RunButtonControlId = "BtnRunLarge";
        public const string RunFromCacheButtonControlId = "BtnRunFromCacheLarge";
        public const string RunInBackgroundButtonControlId = "BtnRunInBackgroundLarge";
        public const string DesignControlId = "BtnDesign";
        public const string SplitDesignControlId = "SplitDesign";
        public const string DesignLargeControlId = "BtnDesignLarge";
        public const string DesignFastControlId = "BtnDesignFast";
        public const string DesignMenuControlId = "MenuDesign";
        public const string UnlockControlId = "BtnUnlock";
        public const string UnhideControlId = "BtnUnhide";

        /// <summary>
        /// Small and large Jfx buttons have separate ids. The large ids end in "Large", which keeps
        /// them distinct from the small ids.
        /// </summary>
        public const string JfxNlControlId = "BtnJfxNl";
        public const string JfxNfControlId = "BtnJfxNf";
        public const string JfxNpControlId = "BtnJfxNp";
        public const string JfxGlControlId = "BtnJfxGl";

        public const string JfxNlLargeControlId = "BtnJfxNlLarge";
        public const string JfxNfLargeControlId = "BtnJfxNfLarge";
        public const string JfxNpLargeControlId = "BtnJfxNpLarge";
        public const string JfxGlLargeControlId = "BtnJfxGlLarge";

        /// <summary>
        /// The split Jfx button and its large face use different ids. The large face's id drops
        /// "Split", so it does not follow the pattern of the split Run ids.
        /// </summary>
        public const string SplitJfxButtonControlId = "SplitJfxBtn";
        public const string SplitJfxLargeButtonControlId = "BtnJfxLarge";

        public const string CheckErrorControlId = "BtnCheckError";
        public const string DrilldownControlId = "BtnDrilldown";
        public const string FinancialsControlId = "BtnFinancials";
        public const string BrowserControlId = "BtnBrowser";
        public const string SnippetsControlId = "BtnSnippets";
        public const string SplitQuoteControlId = "SplitQuote";
        public const string TableBuilderControlId = "BtnTableBuilder";
        public const string DataSourceControlId = "MnuDataSource";
        public const string CompanyControlId = "MnuCompany";
        public const string TestConnectionControlId = "TestConnection";
        public const string HelpMenuId = "MnuHelp";
        public const string SettingsMenuId = "MnuSettings";
        public const string PublishControlId = "BtnPublish";
        public const string ReportOptionsControlId = "BtnReportOptions";
        public const string AboutControlId = "BtnAbout";
        public const string ApplicationSettingsControlId = "BtnApplicationSettings";
        /// <summary>
        /// This id and the three group ids below name ribbon groups rather than single buttons.
        /// </summary>
        public const string ReportModeNotificationControlId = "GrpReportModeNotification";

        public const string ToolsControlId = "GrpTools";
        public const string SettingsControlId = "GrpSettings";
        public const string InformationControlId = "GrpInformation";

        /// <summary>
        /// The Word export split button, its large face and its two menu actions. Captions and tips
        /// are chosen by tags such as "ExportToWordLarge", not by these ids.
        /// </summary>
        public const string SplitExportWordButtonControlId = "SplitExportWordBtn";
        public const string ExportToWordLargeButtonControlId = "BtnExportToWordLarge";
        public const string ConfigureWordExportButtonControlId = "BtnConfigureWordExport";
        public const string GenerateWordButtonControlId = "BtnGenerateWord";

        /// <summary>
        /// Sign-in and Lineos controls. Only the tag "ConfigureReportAssist" has its own enablement
        /// rule tied to the Lineos data source type.
        /// </summary>
        public const string LoginControlId = "BtnLogin";
        public const string LogoutControlId = "BtnLogout";
        public const string SplitLineosButtonControlId = "SplitLineosBtn";
        public const string LineosDocAssistButtonControlId = "BtnLineosDocAssist";
        public const string OpenLineosButtonControlId = "BtnOpenLineos";
        public const string ConfigureReportAssistButtonControlId = "BtnConfigureReportAssist";

        public const string AIAnalysisRangeID = "AIButton";
        public const string AIAnalysisCellID = "AIButton2";

        /// <summary>
        /// These names are written as attribute values into the generated menu XML, and the ribbon
        /// host resolves such callback names by method name. Changing a value here without renaming
        /// the matching handler leaves the menu items without a working action or pressed state.
        /// </summary>
        const string DataSourceClickCallback = "DataSourceClick";
        const string DataSourceGetPressedCallback = "DataSourceGetPressed";

        const string CompanyClickCallback = "CompanyClick";
        const string CompanyGetPressedCallback = "CompanyGetPressed";

        /// <summary>
        /// Every generated menu item uses these two tip callback names, so item names reach
        /// GetControlTooltip and GetControlSupertip as tags.
        /// </summary>
        const string ControlGetTooltipCallback = "ControlGetTooltip";
        const string ControlGetSupertipCallback = "ControlGetSupertip";

        /// <summary>
        /// Key tips returned by GetControlKeytip. The run tips "R", "RUN", "RC" and "RB" share a
        /// first letter. The two subscription notices share "SE", and the three trial buttons share
        /// "TR".
        /// </summary>
        const string JetHotKey = "J";
        const string DesignHotKey = "D";
        const string RunMenuHotKey = "R";
        const string RunHotKey = "RUN";
        const string RunFromCacheHotKey = "RC";
        const string RunInBackgroundHotKey = "RB";
        const string PublishHotKey = "UP";
        const string SaveInBudgetHotKey = "SVB";
        const string SubmitToBudgetHotKey = "STB";
        const string UnlockHotKey = "UN";
        const string UnhideHotKey = "UH";
        const string PurgeCacheHotKey = "PC";
        const string JfxMenuHotKey = "JF";
        const string ReportOptionsHotKey = "O";
        const string ReportWizardHotKey = "W";
        const string TableBuilderHotKey = "TB";
        const string BrowserHotKey = "B";
        const string SnippetsHotKey = "SP";
        const string PivotTableMenuHotKey = "PV";
        const string QuoteMenuHotKey = "Q";
        const string DrilldownHotKey = "L";
        const string CheckErrorHotKey = "CE";
        const string ScheduleHotKey = "SD";
        const string BatchReportWizardHotKey = "BW";
        const string UserDataHotKey = "UD";
        const string SettingsHotKey = "JS";
        const string DataSourceSettingsHotKey = "JD";
        const string DataSourceMenuHotKey = "E";
        const string CompanyMenuHotKey = "CO";
        const string HelpHotKey = "H";
        const string ToolHotKey = "TO";
        const string SubscriptionExpiredHotKey = "SE";
        const string ActivateJetFinancialsHotKey = "V";
        const string FinancialsHotKey = "FF";
        const string AutomaticUpdateHotkey = "AU";
        const string ExportToWordHotKey = "EW";
        const string OpenJetHubHotKey = "JH";
        const string TrialButtonHotKey = "TR";

        /// <summary>
        /// Backing field for the selected data source name. It can hold null until the property
        /// getter first reads it and replaces null with an empty string.
        /// </summary>
        string mySelectedDataSource;


        /// <summary>
        /// Backing field for the selected company name. It follows the same null-to-empty rule as
        /// the data source field.
        /// </summary>
        string mySelectedCompany;

        /// <summary>
        /// Never returns null: a null selection is stored back as an empty string on read, so
        /// callers and the menu caption can use it directly.
        /// </summary>
        public string SelectedDataSource
        {
            get
            {
                // The check also matches an empty string, which is then written back unchanged.
                // After the first read the field is never null until a setter stores null again.
                if (string.IsNullOrEmpty(mySelectedDataSource))
                {
                    mySelectedDataSource = string.Empty;
                }

                return mySelectedDataSource;
            }

            // Null is accepted here. It is normalized only on the next read, so the field itself
            // can still be null between a set and a get.
            set { mySelectedDataSource = value; }
        }

        /// <summary>
        /// Same normalization as SelectedDataSource. The "Company" caption returns this value, so
        /// with no selection the menu label is blank rather than the raw tag name the default
        /// branch would give.
        /// </summary>
        public string SelectedCompany
        {
            get
            {
                if (string.IsNullOrEmpty(mySelectedCompany))
                {
                    mySelectedCompany = string.Empty;
                }

                return mySelectedCompany;
            }

            set { mySelectedCompany = value; }
        }

        /// <summary>
        /// GetControlEnabled reads this for the Jfx and Financials rules, and
        /// GetControlEnabledJetFinancials reads it for GL and Financials. The caption, tooltip and
        /// supertip methods take design mode as a parameter instead of reading this property, so
        /// they follow whatever value the caller passes.
        /// </summary>
        public bool InDesignMode { get; set; }

        /// <summary>
        /// The menu content methods call this without a null check, so they need the constructor to
        /// have received a ribbon. RefreshRibbon is the only member that tests it for null.
        /// </summary>
        RibbonUI Ribbon { get; set; }

        /// <summary>
        /// A new ribbon starts in design mode; GetControlEnabled reads this flag for the Jfx and
        /// Financials buttons.
        /// </summary>
        public JetRibbon(RibbonUI ribbon)
        {
            this.InDesignMode = true;
            Ribbon = ribbon;
        }

        /// <summary>
        /// Returns the label for a ribbon tag. The optional arguments matter only for a few tags:
        /// the days count for the expiring notice, the registration flag for the Essentials button,
        /// the last run type for the split Run button and design mode for the design buttons. A tag
        /// with no case returns the tag itself, so a missing entry shows as its raw name.
        /// </summary>
        public string GetControlCaption(string tag, int daysToJetFinancialsExpiration = 0,
                                        bool isJetExpressUnregistered = false,
                                        RunType lastRunType = RunType.Report,
                                        bool inDesignMode = true)
        {

            switch (tag)
            {
                // "Reports Center" is a literal here. The two cases below format it into resource
                // templates, so the product name in those captions does not come from
                // StringResources.
                case ("ReportsCenter"):
                    return "Reports Center";
                case ("UploadReportsCenter"):
                    return string.Format(StringResources.UploadReportsCenterCaption, "Reports Center");
                case ("AccessReportsCenter"):
                    return string.Format(StringResources.AccessReportsCenterCaption, "Reports Center");
                case ("AnalyzeWithLineos"):
                    return StringResources.AnalyzeDataWithLineosCaption;
                case ("LineosDocAssist"):
                    return StringResources.LineosCaption;
                case ("OpenLineos"):
                    return StringResources.OpenLineosCaption;
                case ("ConfigureReportAssist"):
                    return StringResources.ConfigureReportAssistCaption;
                case ("Mode"):
                    return StringResources.ModeCaption;
                // "Design" and the menu id "MenuDesign" share text. The inDesignMode argument
                // defaults to true, so a caller that leaves it out always gets the plain design
                // caption.
                case ("Design"):
                case (DesignMenuControlId):
                    if (inDesignMode)
                    {
                        return StringResources.DesignCaption;
                    }
                    return StringResources.GoToDesignCaption;
                // DesignLarge picks one of three captions. In design mode it shows the design
                // caption. Out of design mode it shows the plain go-to-design caption only when
                // the last go-to-design type was GoToDesign, and the fast caption for any other
                // type. For example, a last type other than GoToDesign with inDesignMode false
                // gives GoToDesignFastCaption.
                case ("DesignLarge"):
                    if (inDesignMode)
                    {
                        return StringResources.DesignCaption;
                    }
                    else if (JetAddIn.Instance.LastGoToDesignType != GoToDesignType.GoToDesign)
                    {
                        return StringResources.GoToDesignFastCaption;
                    }
                    return StringResources.GoToDesignCaption;
                case ("DesignFast"):
                    return StringResources.GoToDesignFastCaption;
                case ("ReportGroup"):
                    return StringResources.ReportCaption;
                // The cache run is labelled RunFromCache. In the split button case below, that
                // label corresponds to RunType.Refresh, not to a run type of the same name.
                case ("RunFromCacheLarge"):
                case ("RunFromCache"):
                    return StringResources.RunFromCacheCaption;
                case ("Run"):
                case ("RunLarge"):
                    return StringResources.RunCaption;
                case ("RunInBackground"):
                case ("RunInBackgroundLarge"):
                    return StringResources.RunInBackgroundCaption;
                // With the default lastRunType of Report, a caller that passes nothing gets the
                // plain Run caption for the split button.
                case ("SplitRunLarge"):
                    // The split Run button mirrors the last run kind; any run type other than
                    // RunFromCache and Run falls to the background caption.
                    if (lastRunType == RunType.Refresh)
                    {
                        return StringResources.RunFromCacheCaption;
                    }
                    if (lastRunType == RunType.Report)
                    {
                        return StringResources.RunCaption;
                    }
                    else
                    {
                        return StringResources.RunInBackgroundCaption;
                    }

                // PublishToService uses UploadCaption, while the "Upload" tag further down uses
                // UploadUserDataCaption. The two tags are labelled differently.
                case ("PublishToService"):
                    return StringResources.UploadCaption;
                case ("SaveInBudget"):
                    return StringResources.SaveInBudgetCaption;
                case ("SubmitToBudget"):
                    return StringResources.SubmitToBudgetCaption;
                case ("PurgeCache"):
                    return StringResources.PurgeCacheCaption;
                case ("Unlock"):
                    return StringResources.UnlockCaption;
                case ("Unhide"):
                    return StringResources.UnhideCaption;
                case ("SplitJfx"):
                    // The leading spaces are part of the label as the ribbon shows it, so trimming
                    // them changes the visible caption.
                    return "     " + StringResources.JfxCaption;
                // The Jfx short labels are literals rather than StringResources entries, and the
                // small and large tags share them. GetControlKeytip uses the same two letters as
                // key tips for the large variants.
                case ("JfxNlLarge"):
                case ("JfxNl"):
                    return "NL";
                // JfxLarge has the same resource text as SplitJfx but without the leading spaces.
                case ("JfxLarge"):
                    return StringResources.JfxCaption;
                case ("JfxNfLarge"):
                case ("JfxNf"):
                    return "NF";
                case ("JfxNpLarge"):
                case ("JfxNp"):
                    return "NP";
                case ("JfxGl"):
                    return "GL";
                case ("JfxGlLarge"):
                    // Only Financials editions, real or simulated, get the long General Ledger
                    // label; everything else shows "GL".
                    return ProductManager.Instance.IsTelrirexFinancials ||
                           ProductManager.Instance.IsSimulatedFinancials
                               ? StringResources.GeneralLedgerCaption
                               : "GL";
                case ("Financials"):
                    return StringResources.FastFinancialsCaption;
                case ("ReportOptions"):
                    return StringResources.ReportOptionsCaption;
                case ("ReportWizard"):
                    return StringResources.ReportWizardCaption;
                case ("TableBuilder"):
                    return StringResources.TableBuilderCaption;
                case ("Browser"):
                    return StringResources.BrowserCaption;
                case ("Snippets"):
                    return StringResources.SnippetsCaption;
                case ("Drilldown"):
                    return StringResources.DrilldownCaption;
                case ("CheckError"):
                    return StringResources.CheckErrorCaption;
                case ("QuoteMenu"):
                    return StringResources.QuoteCaption;
                case ("QuoteLarge"):
                    return StringResources.QuoteCaption;
                case ("QuoteGlobal"):
                    return StringResources.QuoteGlobalCaption;
                case ("Unquote"):
                    return StringResources.UnquoteCaption;
                case ("Tools"):
                    return StringResources.ToolsCaption;
                case ("Distribution"):
                    return StringResources.DistributionCaption;
                case ("Schedule"):
                    return StringResources.ScheduleCaption;
                case ("BatchReportWizard"):
                    return StringResources.BatchReportWizardCaption;
                case ("UserData"):
                    return StringResources.UserDataCaption;
                case ("Upload"):
                    return StringResources.UploadUserDataCaption;
                case ("PurgeRunFromCache"):
                    return StringResources.PurgeRunFromCacheCaption;
                case ("PurgeRun"):
                    return StringResources.PurgeRunCaption;
                case ("PurgeDesign"):
                    return StringResources.PurgeDesignCaption;
                case ("Settings"):
                    return StringResources.SettingsCaption;
                case ("SettingsMenu"):
                    return StringResources.SettingsCaption;
                case ("ApplicationSettings"):
                    return StringResources.ApplicationSettingsCaption;
                case ("NoDataSourceSettings"):
                case ("DataSourceSettings"):
                    return StringResources.DataSourceSettingsCaption;
                case ("DataSource"):
                    // The data source and company menus show the current selection, which is an
                    // empty string rather than null when nothing is selected.
                    return SelectedDataSource;
                case ("Company"):
                    return SelectedCompany;
                // TestConnectionControlId ("TestConnection") is used as both the control id and
                // the tag, so this case matches the id value.
                case (TestConnectionControlId):
                    return StringResources.TestConnectionCaption;
                case ("Information"):
                    return StringResources.InformationCaption;
                case ("HelpMenu"):
                    return StringResources.HelpCaption;
                case ("LicenseActivation"):
                    return StringResources.ActivateJetLicenseCaption;
                case ("BelroTiaHelp"):
                    return StringResources.HelpCenterCaption;
                case ("About"):
                    return StringResources.AboutCaption;
                case ("Logging"):
                    return StringResources.LoggingEnabledCaption;
                case ("Login"):
                    return StringResources.LoginBtnCaption;
                case ("Logout"):
                    return StringResources.LogoutBtnCaption;
                case ("Account"):
                    return StringResources.AccountCaption;
                case ("CentralizedSettingsError"):
                    // A service-tier authentication failure without Windows authentication turns
                    // the error button into a sign-in prompt; any other centralized settings
                    // failure shows the generic error text.
                    return (JetSettings.Instance.ServiceTierAuthenticationError && !JetSettings.Instance.UseWindowsAuth) ? StringResources.SignInCaption : StringResources.CentralizedSettingsErrorCaption;
                // An unregistered Express install sees the registration caption. Any other install
                // sees the professional activation caption with Strings.BelroTia formatted in.
                case ("ActivateJetEssentials"):
                    return isJetExpressUnregistered
                                                       ? StringResources.ExpressRegistrationCaption
                                                       : string.Format(
                                                           StringResources.ActivateJetProfessionalCaption,
                                                           Strings.BelroTia);
                case ("UpdateAvailable"):
                    return StringResources.UpdateAvailableCaption;
                case ("RibbonModifiedNotification"):
                    return StringResources.RibbonModifiedNotificationCaption;
                // The simulation checks run in order: simulated Express first, then simulated
                // Financials. If both flags were set, the Express text would win. With neither
                // set, the caption names the Viewer.
                case ("SimulatingNotification"):
                    if (ProductManager.Instance.IsSimulatedExpress)
                    {
                        return string.Format(StringResources.SimulatingCaption, Strings.JetBasics);
                    }
                    if (ProductManager.Instance.IsSimulatedFinancials)
                    {
                        return string.Format(StringResources.SimulatingCaption, Strings.BelroTiaFinancials);
                    }
                    return string.Format(StringResources.SimulatingCaption, StringResources.ViewerCaption);
                case ("SplitPivotTable"):
                    return StringResources.PivotTableCaption;
                case ("PivotTable"):
                    return StringResources.PivotTableCaption;
                case ("PivotTableLarge"):
                    return StringResources.PivotTableCaption;
                case ("PivotChart"):
                    return StringResources.PivotChartCaption;
                case ("PivotUpdateDataSources"):
                    return StringResources.PivotUpdateDataSourcesCaption;
                case ("GiveFeedback"):
                    return StringResources.GiveFeedbackCaption;
                // Environment.NewLine is passed as the format argument, so the template can break
                // the label across lines wherever it places that placeholder.
                case ("ReportModeNotificationLabel"):
                    return string.Format(StringResources.ReportModeRibbonNotificationMessage, Environment.NewLine);

                //Subscriptions and Jet Financials Activation
                case ("Subscription"):
                    return StringResources.SubscriptionCaption;
                case ("SubscriptionExpiredNotification"):
                    return StringResources.ExpiredCaption;
                case ("SubscriptionExpiringNotification"):
                    // The days argument defaults to 0, so a caller that omits it gets the
                    // "expiring today" caption.
                    return GetJetFinancialsExpiringMessage(daysToJetFinancialsExpiration);
                case ("ActivateJetFinancials"):
                    return StringResources.ActivateCaption;
                case ("GenerateWordLarge"):
                case ("GenerateWord"):
                    return StringResources.GenerateWordDocumentCaption;
                case ("ConfigureWordExport"):
                case ("ConfigureWordExportLarge"):
                    return StringResources.ConfigureWordExportCaption;
                case ("ExportToWordLarge"):
                    // The mediator gives back the Word export state, with ConfigureWord assumed
                    // when no one answers; any state other than ConfigureWord shows the generate
                    // wording.
                    return Mediator.Instance.NotifyFunction<ExportToWord>(GartaDex.MediatorNotifications.GetLastUsedExportToWord, ExportToWord.ConfigureWord) !=
                           ExportToWord.ConfigureWord
                               ? StringResources.GenerateWordDocumentCaption
                               : StringResources.ConfigureWordExportCaption;
                case ("UnlockMoreFeatures"):
                    return StringResources.MoreFeaturesCaption;
                case ("Upgrade"):
                    return StringResources.UpgradeCaption;
                case ("OpenJetHub"):
                    // OpenJetHub formats the product name into an "open" template, while the
                    // JetHub tag shows the bare name.
                    return string.Format(StringResources.OpenJetHubCaption, Strings.JetHub);
                case ("JetHub"):
                    return Strings.JetHub;
                case ("TrialGroup"):
                    return StringResources.TrialGroupCaption;
                case ("TrialButtonEligible"):
                    return StringResources.TrialEligibleCaption;
                case ("TrialButtonActive"):
                    return StringResources.TrialActiveCaption;
                case ("TrialButtonExpired"):
                    return StringResources.TrialExpiredCaption;
                default:
                    return tag;
            }
        }

        /// <summary>
        /// Only the two design toggles report pressed, and that follows design mode; every other
        /// toggle reads as not pressed.
        /// </summary>
        public bool GetToggleButtonPressed(string tag, bool inDesignMode)
        {
            // "MenuDesign" and "DesignFast" are not matched here, so they always read as not
            // pressed even though their captions follow design mode.
            if (tag == "Design" || tag == "DesignLarge")
            {
                return inDesignMode;
            }

            return false;
        }

        /// <summary>
        /// Returns the Office key tip for a tag, or an empty string for tags with none. Tips are
        /// not unique: both subscription notices share "SE" and all three trial buttons share "TR",
        /// which relies on only one of each group being visible at a time.
        /// </summary>
        public string GetControlKeytip(string tag)
        {
            switch (tag)
            {
                // A tag equal to Strings.BelroTia gets "J". Because C# case labels must be
                // compile-time constants, Strings.BelroTia is a const, and this mapping is fixed
                // when the code is compiled.
                case (Strings.BelroTia):
                    return JetHotKey;
                case ("DesignLarge"):
                case ("Design"):
                    return DesignHotKey;
                // The split Run button is matched by its id "SplitRun". The caption tag
                // "SplitRunLarge" has no key tip case, so a lookup for it returns an empty string.
                case (SplitRunButtonControlId):
                    return RunMenuHotKey;
                case ("RunFromCacheLarge"):
                    return RunFromCacheHotKey;
                case ("RunInBackgroundLarge"):
                    return RunInBackgroundHotKey;
                case ("RunLarge"):
                    return RunHotKey;
                case ("PurgeCache"):
                    return PurgeCacheHotKey;
                case ("Unlock"):
                    return UnlockHotKey;
                case ("Unhide"):
                    return UnhideHotKey;
                // Only the large Jfx tags have key tips, each equal to its two-letter caption. The
                // small tags "JfxGl", "JfxNl" and so on fall to the default and get none.
                case ("JfxGlLarge"):
                    return "GL";
                case ("JfxNlLarge"):
                    return "NL";
                case ("JfxNfLarge"):
                    return "NF";
                case ("JfxNpLarge"):
                    return "NP";
                case ("Financials"):
                    return FinancialsHotKey;
                case ("ReportOptions"):
                    return ReportOptionsHotKey;
                case ("ReportWizard"):
                    return ReportWizardHotKey;
                case ("TableBuilder"):
                    return TableBuilderHotKey;
                case ("Browser"):
                    return BrowserHotKey;
                case ("Snippets"):
                    return SnippetsHotKey;
                case ("Drilldown"):
                    return DrilldownHotKey;
                case ("CheckError"):
                    return CheckErrorHotKey;
                case ("Schedule"):
                    return ScheduleHotKey;
                case ("BatchReportWizard"):
                    return BatchReportWizardHotKey;
                case ("UserData"):
                    return UserDataHotKey;
                // NoDataSourceSettings gets "JD", while "DataSourceSettings" has no case and
                // returns an empty string.
                case ("NoDataSourceSettings"):
                    return DataSourceSettingsHotKey;
                case ("SettingsMenu"):
                    return SettingsHotKey;
                case ("DataSource"):
                    return DataSourceMenuHotKey;
                case ("Company"):
                    return CompanyMenuHotKey;
                case ("HelpMenu"):
                    return HelpHotKey;
                case ("PublishToService"):
                    return PublishHotKey;
                case ("SaveInBudget"):
                    return SaveInBudgetHotKey;
                case ("SubmitToBudget"):
                    return SubmitToBudgetHotKey;
                case ("SplitPivotTable"):
                    return PivotTableMenuHotKey;
                // The split Quote button is matched by its id constant "SplitQuote", and gets "Q".
                case (SplitQuoteControlId):
                    return QuoteMenuHotKey;
                case ("SplitJfx"):
                    return JfxMenuHotKey;
                case ("SubscriptionExpiredNotification"):
                case ("SubscriptionExpiringNotification"):
                    return SubscriptionExpiredHotKey;
                case ("ActivateJetFinancials"):
                    return ActivateJetFinancialsHotKey;
                case ("UpdateAvailable"):
                    return AutomaticUpdateHotkey;
                // Word export's key tip is tied to the "SplitExportToWord" tag, not to the large
                // button tag.
                case ("SplitExportToWord"):
                    return ExportToWordHotKey;
                case ("OpenJetHub"):
                    return OpenJetHubHotKey;
                case ("TrialButtonActive"):
                case ("TrialButtonEligible"):
                case ("TrialButtonExpired"):
                    return TrialButtonHotKey;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the long hover text. As with tooltips, an unknown tag returns empty, and the
        /// optional arguments matter only for the design, run and Essentials tags.
        /// </summary>
        public string GetControlSupertip(string tag,
                                         bool isJetExpressUnregistered = false,
                                         RunType lastRunType = RunType.Report,
                                         bool inDesignMode = true)
        {
            switch (tag)
            {
                case ("OpenLineos"):
                    return StringResources.LineosSupertip;
                case ("ConfigureReportAssist"):
                    return StringResources.ConfigureReportAssistSupertip;
                case ("Design"):
                case (DesignMenuControlId):
                    if (inDesignMode)
                    {
                        return StringResources.DesignModeSupertip;
                    }

                    return StringResources.GoToDesignSuperTip;
                // The design-mode test comes first, then a check for the last type being
                // GoToDesign. The outcome matches the caption method, which tests for a type other
                // than GoToDesign. For example, out of design mode with GoToDesign last used, this
                // returns GoToDesignSuperTip.
                case ("DesignLarge"):
                    if (inDesignMode)
                    {
                        return StringResources.DesignModeSupertip;
                    }
                    else if (JetAddIn.Instance.LastGoToDesignType == GoToDesignType.GoToDesign)
                    {
                        return StringResources.GoToDesignSuperTip;
                    }

                    return StringResources.GoToDesignFastSuperTip;
                case ("DesignFast"):
                    return StringResources.GoToDesignFastSuperTip;
                case ("RunFromCache"):
                case ("RunFromCacheLarge"):
                    return StringResources.RunFromCacheSupertip;
                case ("Run"):
                case ("RunLarge"):
                    return StringResources.RunSupertip;
                case ("RunInBackground"):
                case ("RunInBackgroundLarge"):
                    return StringResources.RunInBackgroundSupertip;
                // The split Run supertip maps run types the same way as its caption: Refresh gives
                // the cache text, Report gives the run text and every other value gives the
                // background text.
                case ("SplitRunLarge"):
                    if (lastRunType == RunType.Refresh)
                    {
                        return StringResources.RunFromCacheSupertip;
                    }
                    if (lastRunType == RunType.Report)
                    {
                        return StringResources.RunSupertip;
                    }
                    else
                    {
                        return StringResources.RunInBackgroundSupertip;
                    }

                case ("Logging"):
                    return StringResources.EnableLoggingMessage;
                case ("Login"):
                    return StringResources.EnableLoginMessage;
                case ("Logout"):
                    return StringResources.EnableLogoutMessage;
                // For a service-tier sign-in failure this returns the sign-in caption resource as
                // the supertip, the same string the caption and tooltip return in that case.
                case ("CentralizedSettingsError"):
                    return (JetSettings.Instance.ServiceTierAuthenticationError && !JetSettings.Instance.UseWindowsAuth) ? StringResources.SignInCaption : StringResources.CentralizedSettingsErrorMessage;
                // The two branches format different product strings: Strings.JetBasics for the
                // unregistered registration text, and Strings.BelroTia for the professional
                // activation text.
                case ("ActivateJetEssentials"):
                    return isJetExpressUnregistered
                                                       ? string.Format(StringResources.ExpressRegistrationSupertipV2,
                                                                       Strings.JetBasics)
                                                       : string.Format(
                                                           StringResources.ActivateJetProfessionalSupertip,
                                                           Strings.BelroTia);
                // The update and ribbon-modified supertips both insert
                // ProductManager.Instance.Edition, which is read at call time.
                case ("UpdateAvailable"):
                    return string.Format(StringResources.UpdateAvailableSuperTip,
                                         ProductManager.Instance.Edition);
                case ("RibbonModifiedNotification"):
                    return string.Format(StringResources.RibbonModifiedNotificationSupertipV2,
                                         ProductManager.Instance.Edition);
                // Same precedence as the caption: simulated Express, then simulated Financials,
                // then the Viewer message. The Viewer case returns its own resource directly and
                // does no formatting.
                case ("SimulatingNotification"):
                    if (ProductManager.Instance.IsSimulatedExpress)
                    {
                        return string.Format(StringResources.SimulationMessage, Strings.JetBasics);
                    }
                    if (ProductManager.Instance.IsSimulatedFinancials)
                    {
                        return string.Format(StringResources.SimulationMessage, Strings.BelroTiaFinancials);
                    }
                    return StringResources.SimulateViewerMessage;
                case ("PurgeCache"):
                    return StringResources.PurgeCacheSupertip;
                case ("Unlock"):
                    return StringResources.UnlockSupertip;
                case ("Unhide"):
                    return StringResources.UnhideSupertip;
                case ("JfxGlLarge"):
                case ("JfxGl"):
                    return StringResources.JfxGlSupertip;
                case ("JfxNlLarge"):
                case ("JfxNl"):
                    return StringResources.JfxNlSupertip;
                case ("JfxNfLarge"):
                case ("JfxNf"):
                    return StringResources.JfxNfSupertip;
                case ("JfxNpLarge"):
                case ("JfxNp"):
                    return StringResources.JfxNpSupertip;
                case ("Financials"):
                    return StringResources.FastFinancialsSupertip;
                case ("ReportOptions"):
                    return StringResources.ReportOptionsSupertip;
                case ("ReportWizard"):
                    // Express and simulated Express wrap the normal supertip in the upgrade text,
                    // so the user can see why the feature is limited.
                    return ProductManager.Instance.IsExpress ||
                           ProductManager.Instance.IsSimulatedExpress
                               ? string.Format(StringResources.UpgradeJetSuperTip,
                                               StringResources.ReportWizardSupertip,
                                               Strings.BelroTia, Strings.JetTelemetry)
                               : StringResources.ReportWizardSupertip;
                case ("TableBuilder"):
                    return StringResources.TableBuilderSupertip;
                case ("Browser"):
                    // Browser follows the ReportWizard pattern. UpgradeJetSuperTip receives the
                    // normal supertip plus the two product strings as format arguments, so the
                    // normal text is embedded rather than replaced.
                    return ProductManager.Instance.IsExpress ||
                           ProductManager.Instance.IsSimulatedExpress
                               ? string.Format(StringResources.UpgradeJetSuperTip, StringResources.BrowserSupertip, Strings.BelroTia, Strings.JetTelemetry)
                               : StringResources.BrowserSupertip;
                case ("Snippets"):
                    return StringResources.SnippetsSupertip;
                case ("Drilldown"):
                    return StringResources.DrilldownSupertip;
                case ("CheckError"):
                    return StringResources.CheckErrorSupertip;
                case ("QuoteMenu"):
                    return StringResources.QuoteSupertip;
                case ("QuoteLarge"):
                    return StringResources.QuoteSupertip;
                case ("QuoteGlobal"):
                    return StringResources.QuoteGlobalSupertip;
                case ("Unquote"):
                    return StringResources.UnquoteSupertip;
                case ("Schedule"):
                    // Schedule and BatchReportWizard are wrapped the same way for Express and
                    // simulated Express.
                    return ProductManager.Instance.IsExpress ||
                           ProductManager.Instance.IsSimulatedExpress
                               ? string.Format(StringResources.UpgradeJetSuperTip,
                                               StringResources.ScheduleSupertip, Strings.BelroTia, Strings.JetTelemetry)
                               : StringResources.ScheduleSupertip;
                case ("BatchReportWizard"):
                    return ProductManager.Instance.IsExpress ||
                           ProductManager.Instance.IsSimulatedExpress
                               ? string.Format(StringResources.UpgradeJetSuperTip,
                                               StringResources.BatchReportWizardSupertip,
                                               Strings.BelroTia, Strings.JetTelemetry)
                               : StringResources.BatchReportWizardSupertip;
                case ("Upload"):
                    return StringResources.UploadSupertip;
                case ("PurgeRunFromCache"):
                    return StringResources.PurgeRunFromCacheSupertip;
                case ("PurgeRun"):
                    return StringResources.PurgeRunSupertip;
                case ("PurgeDesign"):
                    return StringResources.PurgeDesignSupertip;
                case ("SettingsMenu"):
                    return StringResources.SettingsSuperTip;
                case ("ApplicationSettings"):
                    return StringResources.ApplicationSettingsSuperTip;
                case ("DataSourceSettings"):
                    return StringResources.DataSourceSettingsSupertip;
                case ("NoDataSourceSettings"):
                    return StringResources.NoDataSourceMessage;
                case ("DataSource"):
                    return StringResources.DataSourceSupertip;
                case ("Company"):
                    return StringResources.CompanySupertip;
                case (TestConnectionControlId):
                    return StringResources.TestConnectionSupertip;
                case ("PivotTable"):
                    return StringResources.PivotTableSupertip;
                case ("PivotChart"):
                    return StringResources.PivotChartSupertip;
                case ("PivotTableLarge"):
                    return StringResources.PivotTableSupertip;
                case ("PivotUpdateDataSources"):
                    return StringResources.PivotTableUpdateDatesourceSupertip;
                // PublishToService receives three format arguments, including Environment.NewLine,
                // so the template controls where the line break falls.
                case ("PublishToService"):
                    return string.Format(StringResources.PublishToServiceSupertipV1, Strings.JetHub, Environment.NewLine, Strings.PrinoRio);
                case ("SaveInBudget"):
                    return string.Format(StringResources.SaveInBudgetSuperTipV1, Strings.JetHub);
                case ("SubmitToBudget"):
                    return string.Format(StringResources.SubmitToBudgetSuperTip, Strings.JetHub);
                case ("GiveFeedback"):
                    return StringResources.GiveFeedbackSupertip;
                case ("About"):
                    return string.Format(StringResources.AboutToolTipV2, ProductManager.Instance.Edition);
                case ("UserData"):
                    return StringResources.UserDataSupertip;
                case ("LicenseActivation"):
                    return StringResources.LicenseActivationSupertip;
                case ("BelroTiaHelp"):
                    return StringResources.BelroTiaHelpSupertip;
                // HelpMenu is listed explicitly, but the result is the same empty string as the
                // default.
                case ("HelpMenu"):
                    return string.Empty;

                //Subscriptions and Jet Financials Activation
                case ("SubscriptionExpiredNotification"):
                    return string.Format(StringResources.ExpiredSubscriptionSupertipV2, Strings.BelroTiaFinancials);
                case ("SubscriptionExpiringNotification"):
                    return string.Format(StringResources.ExpiringSubscriptionSupertipV2, Strings.BelroTiaFinancials);
                case ("ActivateJetFinancials"):
                    return string.Format(StringResources.ActivateJetFinancialsSupertipV2, Strings.BelroTiaFinancials);
                case ("ExportToWordLarge"):
                    return Mediator.Instance.NotifyFunction<ExportToWord>(GartaDex.MediatorNotifications.GetLastUsedExportToWord, ExportToWord.ConfigureWord) !=
                           ExportToWord.ConfigureWord
                               ? StringResources.GenerateWordSupertip
                               : StringResources.ConfigureWordSupertip;
                case ("ConfigureWordExportLarge"):
                case ("ConfigureWordExport"):
                    return StringResources.ConfigureWordSupertip;
                case ("GenerateWord"):
                case ("GenerateWordLarge"):
                    return StringResources.GenerateWordSupertip;
                // On Express the inner OpenJetHub supertip is formatted first, with the hub and
                // budgets names, and the result becomes the first argument of the upgrade
                // template. Other editions get a different supertip resource formatted with the
                // hub name only.
                case ("OpenJetHub"):
                    return ProductManager.Instance.IsExpress ||
                           ProductManager.Instance.IsSimulatedExpress
                               ? string.Format(StringResources.UpgradeJetSuperTip,
                                               string.Format(StringResources.OpenJetHubSupertip, Strings.JetHub, Strings.JetBudgets),
                                               Strings.BelroTia, Strings.JetTelemetry)
                               : string.Format(StringResources.OpenJetHubSupertipV2, Strings.JetHub);
                case ("TrialButtonActive"):
                case ("TrialButtonEligible"):
                case ("TrialButtonExpired"):
                    return StringResources.TrialSuperTip;
                // The Reports Center supertips format in the literal "Platform", while the
                // matching captions use "Reports Center".
                case ("UploadReportsCenter"):
                    return string.Format(StringResources.UploadReportToReportsCenterSupertip, "Platform");
                case ("AccessReportsCenter"):
                    return string.Format(StringResources.AccessReportsCenterSupertip, "Platform");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Decides whether a ribbon control is enabled. The order matters: the data-source gate
        /// runs first, then the Financials editions take their own table, then the Platform sign-in
        /// gate, and only then the general per-tag rules. Unknown tags end up disabled in every
        /// path.
        /// </summary>
        public bool GetControlEnabled(string tag,
                                      UserTypes userType,
                                      bool isJetExpressUnregistered = false)
        {
            // The base data source type is asked through the mediator with NullDataSource as the
            // fallback, so when nothing answers, every tag that needs a data source is treated as
            // having none.
            DataSourceType defaultDataSourceType =
                Mediator.Instance.NotifyFunction<DataSourceType>(MediatorNotifications.GetDefaultDataSourceType, DataSourceType.NoDataSource);
            // This check comes before the edition branch, so even Financials controls are disabled
            // while there is no data source unless TagRequiresDataSource excludes them.
            if (TagRequiresDataSource(tag) && defaultDataSourceType == DataSourceType.NoDataSource)
            {
                // The gate returns before any edition, Platform or role test. A tag that needs a
                // data source is disabled here for every user type while the default data source
                // type is NoDataSource.
                return false;
            }

            // Financials and simulated Financials editions use only the separate table below; none
            // of the Platform, role or centralized-settings rules that follow apply to them.
            if (ProductManager.Instance.IsTelrirexFinancials ||
                ProductManager.Instance.IsSimulatedFinancials)
            {
                // The data source type already fetched is passed on, so the Financials table does
                // not ask the mediator for it again.
                return GetControlEnabledJetFinancials(tag, defaultDataSourceType);
            }

            // A configuration-service connection error counts only when centralized settings are
            // in use; with them off, a stale error flag does not disable anything.
            bool configurationServiceConnectionError = JetSettings.Instance.UseCentralizedSettings &&
                                                       JetSettings.Instance.ConfigurationServiceConnectionError;

            // Simulated Express counts as Express for most rules below. The "DataSource" case and
            // the trial cases test IsExpress alone.
            bool isExpress = ProductManager.Instance.IsExpress ||
                             ProductManager.Instance.IsSimulatedExpress;

            // Starter is read from EditionType, separately from the Express flags. Only the Word
            // export rules use it.
            bool isStarter = ProductManager.Instance.EditionType == EditionType.Starter;

            // The && short-circuits, so the cached-token check is made only when Platform is on.
            // Off Platform this flag is simply false.
            bool isPlatformLoggedIn = JetSettings.Instance.Platform && PlatformIntegrationService.Instance.UserHasValidTokenCached();

            // On Platform, a user who is not signed in with a cached valid token, or who is a
            // Viewer, is limited to the short list of help, settings and sign-in controls below.
            bool platformUserTypeError = JetSettings.Instance.Platform && (!isPlatformLoggedIn || userType == UserTypes.Viewer);

            // The Platform test here repeats what platformUserTypeError already requires, so this
            // branch is entered exactly when that flag is true.
            if (JetSettings.Instance.Platform && platformUserTypeError)
            {
                switch (tag)
                {
                    case ("SplitLineos"):
                    case ("Information"):
                    case ("LineosDocAssist"):
                    case ("UpdateAvailable"):
                    case ("OpenLineos"):
                    case ("Login"):
                    case ("About"):
                    case ("Account"):
                    case ("Upgrade"):
                    case ("Settings"):
                    case ("HelpMenu"):
                    case ("DataSourceSettings"):
                    case (TestConnectionControlId):
                    case ("BelroTiaHelp"):
                    case ("NoDataSourceSettings"):
                    case ("SettingsMenu"):
                    case ("GiveFeedback"):
                    case ("ApplicationSettings"):
                        // These controls stay usable for a restricted Platform user, so help,
                        // settings and sign-in remain reachable before signing in. Every tag not
                        // listed here, including "Logout", is disabled in this state.
                        return true;
                    // ConfigureReportAssist stays available to a restricted Platform user, but
                    // only while the data source is Lineos.
                    case ("ConfigureReportAssist"):
                        return defaultDataSourceType == DataSourceType.Lineos;
                    default:
                        return false;
                }
            }

            // From here on the user is either off Platform, or on Platform, signed in and not a
            // Viewer. Each rule combines role, configuration-service error, edition and data
            // source conditions with &&, so every part must hold.
            switch (tag)
            {
                case ("UploadReportsCenter"):
                case ("AccessReportsCenter"):
                    // Reports Center controls need a non-Viewer user, online settings turned on
                    // and the service flag for Reports Center; all three must hold.
                    bool userPermissions = userType != UserTypes.Viewer && JetSettings.Instance.UseBelroTiaOnlineSettings;

                    return userPermissions && PlatformIntegrationService.Instance.FlaggedForReportsCenter;
                // UserData checks only the edition, with no role or configuration-service
                // condition.
                case ("UserData"):
                    return !isExpress;
                case ("Browser"):
                case ("ReportWizard"):
                    // IsTrialActiveOrNotExpress lets an Express user with an active trial reach
                    // these, while Snippets, Unlock and Unhide below stay closed to Express even
                    // during a trial.
                    return userType == UserTypes.Designer &&
                           !configurationServiceConnectionError &&
                           ProductManager.Instance.IsTrialActiveOrNotExpress;
                case ("Snippets"):
                case ("Unlock"):
                case ("Unhide"):
                    return userType == UserTypes.Designer &&
                           !configurationServiceConnectionError &&
                           !isExpress;
                // Design and quote controls need the Designer role and no configuration-service
                // error. Design mode itself is not checked, so "Design" is enabled in and out of
                // design mode.
                case ("Unquote"):
                case ("Design"):
                case ("DesignLarge"):
                case ("QuoteGlobal"):
                case ("PurgeDesign"):
                case (DesignMenuControlId):
                case ("DesignFast"):
                case ("QuoteLarge"):
                case ("QuoteMenu"):
                    return (userType == UserTypes.Designer &&
                            !configurationServiceConnectionError);
                // CheckError takes its state entirely from the mediator, which defaults to false.
                // No role or error flag is checked, and the tag is exempt from the data-source
                // gate.
                case ("CheckError"):
                    return Mediator.Instance.NotifyFunction<bool>(MediatorNotifications.GetCheckErrorEnabled, false);
                // The run and purge group allows any user type except Viewer, and Express is
                // allowed. "RunInBackground" is handled separately below and excludes Express.
                case ("RunLarge"):
                case ("PurgeRun"):
                case ("RunFromCache"):
                case ("Upload"):
                case ("PurgeCache"):
                case ("RunFromCacheLarge"):
                case ("PurgeRunFromCache"):
                case ("Run"):
                case ("SplitRunLarge"):
                    return (userType != UserTypes.Viewer) &&
                           !configurationServiceConnectionError;
                // The company menu is disabled while DataSources.IsConfigureAIAuthorAssist is set,
                // as are the data source menu and TestConnection below.
                case ("Company"):
                    return userType != UserTypes.Viewer &&
                           !configurationServiceConnectionError &&
                           !Telrirex.Framework.JetDataSourceSettings.DataSources.IsConfigureAIAuthorAssist;
                // Drilldown also needs the mediator's drilldown answer, which defaults to false.
                // If nothing answers, the control stays disabled even for a Designer.
                case ("Drilldown"):
                    return userType != UserTypes.Viewer &&
                           !configurationServiceConnectionError &&
                           Mediator.Instance.NotifyFunction<bool>(MediatorNotifications.GetDrilldownButtonEnabled, false);
                case ("SaveInBudget"):
                case ("PublishToService"):
                case ("SubmitToBudget"):
                    // These check ConfigurationServiceConnectionError directly together with
                    // UseCentralizedSettings being on, which gives the same result as the combined
                    // flag but also makes centralized settings mandatory.
                    return (userType != UserTypes.Viewer) &&
                           !isExpress &&
                           JetSettings.Instance.UseCentralizedSettings &&
                           !JetSettings.Instance.ConfigurationServiceConnectionError;
                // OpenJetHub tests the raw connection error flag together with
                // UseCentralizedSettings, so it is disabled whenever centralized settings are off,
                // just like the budget buttons above.
                case ("OpenJetHub"):
                    return userType != UserTypes.Viewer &&
                           JetSettings.Instance.UseCentralizedSettings &&
                           !JetSettings.Instance.ConfigurationServiceConnectionError &&
                           !isExpress;
                case ("Schedule"):
                case ("BatchReportWizard"):
                    return !isExpress &&
                           userType != UserTypes.Viewer &&
                           !configurationServiceConnectionError;
                case ("RunInBackground"):
                case ("RunInBackgroundLarge"):
                    return (userType != UserTypes.Viewer) &&
                           !configurationServiceConnectionError &&
                           !isExpress;
                // There is no role check, so a Viewer can still open data source settings. Only a
                // configuration-service error or an unregistered Express install disables it.
                case ("DataSourceSettings"):
                    return !configurationServiceConnectionError &&
                           !isJetExpressUnregistered;
                case ("DataSource"):
                    // This uses IsExpress only, not the simulated Express flag, so while Express
                    // is being simulated the data source menu stays enabled.
                    return !configurationServiceConnectionError &&
                           !ProductManager.Instance.IsExpress &&
                           !Telrirex.Framework.JetDataSourceSettings.DataSources.IsConfigureAIAuthorAssist;
                case ("NoDataSourceSettings"):
                    // This is enabled only when there is no data source, and it is exempt from the
                    // data-source gate above, so the user can open settings to add one.
                    return defaultDataSourceType == DataSourceType.NoDataSource;
                // TestConnection is exempt from the data-source gate in TagRequiresDataSource, so
                // this NoDataSource test is the check that disables it when no data source exists.
                case (TestConnectionControlId):
                    return (userType != UserTypes.Viewer) &&
                           !configurationServiceConnectionError &&
                           !Telrirex.Framework.JetDataSourceSettings.DataSources.IsConfigureAIAuthorAssist &&
                           defaultDataSourceType != DataSourceType.NoDataSource;
                // ConfigureReportAssist is also exempt from the gate, and here it depends only on
                // the type being Lineos, with no role or edition check.
                case ("ConfigureReportAssist"):
                    return defaultDataSourceType == DataSourceType.Lineos;
                // These are always enabled once the Platform gate has been passed. Off Platform
                // that means "Logout" and "Login" are both enabled at the same time.
                case ("ApplicationSettings"):
                case ("Settings"):
                case ("HelpMenu"):
                case ("Logging"):
                case ("SettingsMenu"):
                case ("GiveFeedback"):
                case ("Logout"):
                case ("SplitLineos"):
                case ("Information"):
                case ("OpenLineos"):
                case ("BelroTiaHelp"):
                case ("LineosDocAssist"):
                case ("ActivateJetEssentials"):
                case ("About"):
                case ("Login"):
                case ("CentralizedSettingsError"):
                case ("RibbonModifiedNotification"):
                case ("SimulatingNotification"):
                    return true;
                case ("JfxGlLarge"):
                case ("JfxGl"):
                    // The GL button opens up with a NAV, Business Central or GP source, with
                    // working centralized settings, or when the mediator reports a missing Jfx
                    // period; the role and design-mode checks apply in every case.
                    bool allowCentralizedSettings = JetSettings.Instance.UseCentralizedSettings && !JetSettings.Instance.ConfigurationServiceConnectionError;
                    // For example, a Designer in design mode with no connection error and a GP
                    // source gets true, even with centralized settings off. The same user out of
                    // design mode gets false whatever the source type.
                    return (userType == UserTypes.Designer) &&
                           !configurationServiceConnectionError &&
                           InDesignMode &&
                           (IsJfxGlDataSourceAvailable(defaultDataSourceType) || allowCentralizedSettings || Mediator.Instance.NotifyFunction<bool>(MediatorNotifications.JfxPeriodNotFound, false));
                // ReportOptions shares the Jfx rules. Express users get these only during an
                // active trial, through IsTrialActiveOrNotExpress.
                case ("JfxNlLarge"):
                case ("JfxNfLarge"):
                case ("JfxNpLarge"):
                case ("ReportOptions"):
                case ("JfxNl"):
                case ("JfxNf"):
                case ("JfxNp"):
                    return (userType == UserTypes.Designer) &&
                           !configurationServiceConnectionError &&
                           InDesignMode &&
                           ProductManager.Instance.IsTrialActiveOrNotExpress;
                // The split Jfx button and its large face have no edition or trial condition. They
                // can be enabled for an Express Designer in design mode while the individual Jfx
                // items are not.
                case ("SplitJfx"):
                case ("JfxLarge"):
                    return (userType == UserTypes.Designer) &&
                           !configurationServiceConnectionError &&
                           InDesignMode;
                // Outside the Financials editions the Financials button needs design mode, a
                // non-Express edition and a NAV or Business Central source. GP does not qualify,
                // unlike the GL rule above.
                case ("Financials"):
                    return (userType == UserTypes.Designer) &&
                           !configurationServiceConnectionError &&
                           InDesignMode &&
                           !isExpress &&
                           IsFinancialsDataSourceAvailable(defaultDataSourceType);
                case ("TableBuilder"):
                    // TableBuilder is disabled for a CSV data source whatever the role or edition.
                    bool isCsv = defaultDataSourceType == DataSourceType.TextFile;
                    return (userType == UserTypes.Designer) &&
                           !configurationServiceConnectionError &&
                           !isCsv &&
                           ProductManager.Instance.IsTrialActiveOrNotExpress;
                case ("PivotTable"):
                case ("PivotChart"):
                case ("SplitPivotTable"):
                case ("PivotTableLarge"):
                case ("PivotUpdateDataSources"):
                    // Pivot controls also need the mediator's analyzer answer, which defaults to
                    // false, so they stay disabled if nothing responds.
                    return (userType != UserTypes.Viewer) && !configurationServiceConnectionError && !isExpress && Mediator.Instance.NotifyFunction<bool>(MediatorNotifications.IsAnalyzerEnabled, false);
                case ("UpdateAvailable"):
                    return true;
                case ("ConfigureWordExport"):
                case ("GenerateWord"):
                case ("SplitExportToWord"):
                case ("ExportToWordLarge"):
                    // Word export is tied to the Starter edition only; every other edition sees
                    // these disabled.
                    return (isStarter && !configurationServiceConnectionError);
                // UnlockMoreFeatures is always enabled here, with no edition check, and it is
                // exempt from the data-source gate.
                case ("UnlockMoreFeatures"):
                    return true;
                case ("TrialGroup"):
                    // Trial controls show for a registered Express install, and each button only
                    // in its own trial state, so at most one of the three is enabled at a time.
                    return ProductManager.Instance.IsExpress && !isJetExpressUnregistered;
                // The trial buttons repeat the TrialGroup condition and add the TrialType check,
                // which is what separates the three states.
                case ("TrialButtonEligible"):
                    return ProductManager.Instance.IsExpress && !isJetExpressUnregistered && ProductManager.Instance.TrialType == TrialType.PreTrial;
                case ("TrialButtonActive"):
                    return ProductManager.Instance.IsExpress && !isJetExpressUnregistered && ProductManager.Instance.TrialType == TrialType.ActiveTrial;
                case ("TrialButtonExpired"):
                    return ProductManager.Instance.IsExpress && !isJetExpressUnregistered && ProductManager.Instance.TrialType == TrialType.ExpiredTrial;
                case ("LicenseActivation"):
                    // License activation is offered only when not on Platform.
                    return !JetSettings.Instance.Platform;
                default:
                    // Unknown tags, including the generated "DataSource0"-style menu items, are
                    // disabled here. By default they are also subject to the data-source gate.
                    return false;
            }
        }

        /// <summary>
        /// Returns the short screen tip. An unknown tag returns an empty string, including the
        /// generated menu items whose tag is a data source or company name.
        /// </summary>
        public string GetControlTooltip(string tag,
                                        bool isJetExpressUnregistered = false,
                                        RunType lastRunType = RunType.Report,
                                        bool inDesignMode = true)
        {
            // Each design and run tag maps to a tip the same way GetControlCaption maps it to a
            // caption, with the same inDesignMode and lastRunType defaults.
            switch (tag)
            {
                case ("OpenLineos"):
                    return StringResources.OpenLineosCaption;
                case ("ConfigureReportAssist"):
                    return StringResources.ConfigureReportAssistCaption;
                case ("Design"):
                case (DesignMenuControlId):
                    if (inDesignMode)
                    {
                        return StringResources.DesignModeTip;
                    }

                    return StringResources.GoToDesignTip;
                case ("DesignFast"):
                    return StringResources.GoToDesignFastTip;
                case ("DesignLarge"):
                    if (inDesignMode)
                    {
                        return StringResources.DesignModeTip;
                    }

                    if (JetAddIn.Instance.LastGoToDesignType == GoToDesignType.GoToDesign)
                    {
                        return StringResources.GoToDesignTip;
                    }

                    return StringResources.GoToDesignFastTip;
                case ("RunFromCache"):
                case ("RunFromCacheLarge"):
                    return StringResources.RunFromCacheTip;
                case ("Run"):
                case ("RunLarge"):
                    return StringResources.RunTip;
                case ("RunInBackground"):
                case ("RunInBackgroundLarge"):
                    return StringResources.RunInBackgroundTip;
                case ("SplitRunLarge"):
                    if (lastRunType == RunType.Refresh)
                    {
                        return StringResources.RunFromCacheTip;
                    }
                    if (lastRunType == RunType.Report)
                    {
                        return StringResources.RunTip;
                    }
                    else
                    {
                        return StringResources.RunInBackgroundTip;
                    }

                case ("PurgeCache"):
                    return StringResources.PurgeCacheTip;
                case ("Unlock"):
                    return StringResources.UnlockTip;
                case ("Unhide"):
                    return StringResources.UnhideTip;
                case ("JfxGlLarge"):
                case ("JfxGl"):
                    return StringResources.JfxGlTip;
                case ("JfxNlLarge"):
                case ("JfxNl"):
                    return StringResources.JfxNlTip;
                case ("JfxNfLarge"):
                case ("JfxNf"):
                    return StringResources.JfxNfTip;
                case ("JfxNpLarge"):
                case ("JfxNp"):
                    return StringResources.JfxNpTip;
                case ("Financials"):
                    return StringResources.FastFinancialsTip;
                case ("ReportOptions"):
                    return StringResources.ReportOptionsTip;
                case ("ReportWizard"):
                    return StringResources.ReportWizardTip;
                case ("TableBuilder"):
                    return StringResources.TableBuilderTip;
                case ("Browser"):
                    return StringResources.BrowserTip;
                case ("Snippets"):
                    return StringResources.SnippetsTip;
                case ("Drilldown"):
                    return StringResources.DrilldownTip;
                case ("CheckError"):
                    return StringResources.CheckErrorTip;
                case ("Schedule"):
                    return StringResources.ScheduleTip;
                case ("BatchReportWizard"):
                    return StringResources.BatchReportWizardTip;
                case ("UserData"):
                    return StringResources.UserDataTip;
                case ("SettingsMenu"):
                    return StringResources.SettingsTip;
                case ("NoDataSourceSettings"):
                case ("DataSourceSettings"):
                    return StringResources.DataSourceSettingsTip;
                case ("ApplicationSettings"):
                    return StringResources.ApplicationSettingsTip;
                case ("DataSource"):
                    return StringResources.DataSourceTip;
                case ("Company"):
                    return StringResources.CompanyTip;
                case (TestConnectionControlId):
                    // TestConnection reuses its caption resource as the tooltip.
                    return StringResources.TestConnectionCaption;
                case ("HelpMenu"):
                    return StringResources.HelpTip;
                case ("BelroTiaHelp"):
                    return StringResources.BelroTiaHelpTip;
                case ("About"):
                    return string.Format(StringResources.AboutTip, ProductManager.Instance.Edition);
                case ("Logging"):
                    return StringResources.LoggingTip;
                case ("Login"):
                    // The sign-in tip changes with design mode even though the button itself stays
                    // the same.
                    return inDesignMode ? StringResources.LoginAccountTip : StringResources.LoginTip;
                case ("Logout"):
                    return StringResources.LogoutAccountTip;
                case ("CentralizedSettingsError"):
                    return (JetSettings.Instance.ServiceTierAuthenticationError && !JetSettings.Instance.UseWindowsAuth) ? StringResources.SignInCaption : StringResources.CentralizedSettingsErrorTip;
                case ("ActivateJetEssentials"):
                    // An unregistered Express install gets the registration caption as the
                    // tooltip. Otherwise the professional activation tip is formatted with
                    // Strings.BelroTia.
                    return isJetExpressUnregistered
                                                       ? StringResources.ExpressRegistrationCaption
                                                       : string.Format(StringResources.ActivateJetProfessionalTip,
                                                                       Strings.BelroTia);
                case ("UpdateAvailable"):
                    return StringResources.UpdateAvailableCaption;
                case ("RibbonModifiedNotification"):
                    return StringResources.RibbonModifiedNotificationTip;
                // Same precedence as the caption: simulated Express, then simulated Financials,
                // then Viewer. Each branch formats the same tip template with a different name.
                case ("SimulatingNotification"):
                    if (ProductManager.Instance.IsSimulatedExpress)
                    {
                        return string.Format(StringResources.SimulationNotificationTip, Strings.JetBasics);
                    }
                    if (ProductManager.Instance.IsSimulatedFinancials)
                    {
                        return string.Format(StringResources.SimulationNotificationTip, Strings.BelroTiaFinancials);
                    }
                    return string.Format(StringResources.SimulationNotificationTip, StringResources.ViewerCaption);
                case ("PivotTable"):
                    return StringResources.PivotTableTip;
                case ("PivotTableLarge"):
                    return StringResources.PivotTableTip;
                case ("PivotChart"):
                    return StringResources.PivotChartTip;
                case ("PivotUpdateDataSources"):
                    return StringResources.PivotUpdateDataSourcesTip;
                case ("LicenseActivation"):
                    return StringResources.LicenseActivationTip;
                case ("PublishToService"):
                    return string.Format(StringResources.PublishToServiceTipV1, Strings.JetHub);
                case ("SaveInBudget"):
                    return string.Format(StringResources.SaveInBudgetTipV1, Strings.JetHub);
                case ("SubmitToBudget"):
                    return string.Format(StringResources.SubmitToBudgetTip, Strings.JetHub);
                // The split Quote button has a tooltip case here but no caption case, and all
                // three quote tags share QuoteTip.
                case ("SplitQuote"):
                    return StringResources.QuoteTip;
                case ("QuoteMenu"):
                    return StringResources.QuoteTip;
                case ("QuoteLarge"):
                    return StringResources.QuoteTip;
                case ("GiveFeedback"):
                    return StringResources.GiveFeedbackTip;
                case ("QuoteGlobal"):
                    return StringResources.QuoteGlobalTip;
                case ("Unquote"):
                    return StringResources.UnquoteTip;
                case ("Upload"):
                    return StringResources.UploadUserDataTip;
                case ("PurgeRunFromCache"):
                    return StringResources.PurgeRunFromCacheTip;
                case ("PurgeRun"):
                    return StringResources.PurgeRunTip;
                case ("PurgeDesign"):
                    return StringResources.PurgeDesignTip;
                case ("Information"):
                    return StringResources.InformationTip;

                //Subscriptions and Jet Financials Activation
                case ("SubscriptionExpiredNotification"):
                    return StringResources.SubscriptionExpiredTip;
                case ("SubscriptionExpiringNotification"):
                    return StringResources.SubscriptionExpiringTip;
                case ("ActivateJetFinancials"):
                    return string.Format(StringResources.ActivateJetFinancialsTipV2, Strings.BelroTiaFinancials);
                // The mediator is asked on each call, so the tooltip follows the last-used Word
                // export state as it stands when the tooltip is requested.
                case ("ExportToWordLarge"):
                    return Mediator.Instance.NotifyFunction<ExportToWord>(GartaDex.MediatorNotifications.GetLastUsedExportToWord, ExportToWord.ConfigureWord) !=
                           ExportToWord.ConfigureWord
                               ? StringResources.GenerateWordDocumentCaption
                               : StringResources.ConfigureWordExportCaption;
                case ("SplitExportToWord"):
                    return StringResources.ExportToWordCaption;
                case ("ConfigureWordExport"):
                    return StringResources.ConfigureWordExportCaption;
                case ("GenerateWord"):
                    return StringResources.GenerateWordDocumentCaption;
                case ("OpenJetHub"):
                    return string.Format(StringResources.OpenJetHubTooltip, Strings.JetHub);
                case ("TrialButtonEligible"):
                    return StringResources.TrialEligibleCaption;
                case ("TrialButtonActive"):
                    return StringResources.TrialActiveCaption;
                case ("TrialButtonExpired"):
                    return StringResources.TrialExpiredCaption;
                case ("UploadReportsCenter"):
                    return string.Format(StringResources.UploadReportToReportsCenterTip, "Reports Center");
                case ("AccessReportsCenter"):
                    // AccessReportsCenter uses its caption resource as the tooltip, while
                    // UploadReportsCenter uses a dedicated tip resource.
                    return string.Format(StringResources.AccessReportsCenterCaption, "Reports Center");
                default:
                    return string.Empty;
            }
        }

        public string GetDataSourceMenuContent(System.Collections.Generic.IList<string> dataSources)
        {
            // The menu control is invalidated each time its content is built, so Office asks again
            // for the caption, which is the selected name, along with the other properties.
            Ribbon.InvalidateControl(DataSourceControlId);
            // The list is passed straight through. Passing null throws inside GetMenuContent,
            // because it reads items.Count before checking anything.
            return GetMenuContent(dataSources, "DataSource", DataSourceClickCallback, DataSourceGetPressedCallback);
        }

        /// <summary>
        /// Mirrors GetDataSourceMenuContent for companies: it invalidates the company menu control
        /// and builds items with "Company" ids and the company callbacks.
        /// </summary>
        public string GetCompanyMenuContent(System.Collections.Generic.IList<string> companies)
        {
            Ribbon.InvalidateControl(CompanyControlId);
            return GetMenuContent(companies, "Company", CompanyClickCallback, CompanyGetPressedCallback);
        }

        /// <summary>
        /// Invalidates the whole ribbon on the Excel thread so every callback runs again. Before a
        /// ribbon has been attached this does nothing.
        /// </summary>
        public void RefreshRibbon()
        {
            if (Ribbon != null)
            {
                // The null check runs on the calling thread; only the Invalidate call itself is
                // passed to InvokeIfRequired.
                ExcelThreadUtility.InvokeIfRequired(() => Ribbon.Invalidate());
            }
        }

        /// <summary>
        /// Builds the dynamicMenu XML for a list of names, one toggleButton per item, in the
        /// customui 2006/01 namespace that Office expects for dynamic menu content. Item ids are
        /// the idTag plus the zero-based index, so "DataSource0", "DataSource1" and so on; the name
        /// itself goes into tag and label, which means duplicate names get distinct ids but
        /// identical tags. An empty list yields an empty menu element.
        /// </summary>
        private string GetMenuContent(System.Collections.Generic.IList<string> items,
            string idTag,
            string clickCallback,
            string pressedCallback)
        {
            // Only the MemoryStream is disposed by the using block. The writer and reader wrap
            // that stream, and the content is read out before the block ends.
            using (MemoryStream stream = new MemoryStream())
            {
                // The writer encodes as UTF-16, and the StreamReader below detects that from the
                // byte order mark the encoding writes, so the returned string reads back as the
                // same text.
                System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(stream, Encoding.Unicode);

                // The root element declares the customui namespace as its default. The
                // toggleButton children are written without a namespace argument and no prefix, so
                // they belong to that default namespace. No WriteStartDocument call is made, so
                // the output has no XML declaration.
                writer.WriteStartElement("menu", "http://schemas.microsoft.com/office/2006/01/customui");

                // At most 1000 items are emitted; a list of 1500 names shows only the first 1000,
                // and items from index 1000 on are never reachable from the menu.
                int count = items.Count > 1000 ? 1000 : items.Count;
                for (int i = 0; i < count; i++)
                {
                    writer.WriteStartElement("toggleButton");
                    // For example, with idTag "Company", the thirteenth name gets the id
                    // "Company12". Ids stay unique within one menu even when names repeat.
                    writer.WriteAttributeString("id", idTag + i.ToString());
                    // WriteAttributeString escapes the value, so a name containing an ampersand,
                    // angle bracket or quote is written as entities and the XML stays well formed.
                    writer.WriteAttributeString("tag", items[i]);
                    writer.WriteAttributeString("label", items[i]);
                    // All items share one onAction name and one getPressed name, so the handlers
                    // behind those names can tell the items apart only through the id or tag they
                    // receive.
                    writer.WriteAttributeString("onAction", clickCallback);
                    writer.WriteAttributeString("getPressed", pressedCallback);
                    // Every generated item points at the shared tooltip and supertip callbacks, so
                    // those receive item names as tags; a name that happens to match a known tag
                    // such as "Run" would get that control's tip, and any other name falls to the
                    // default empty string.
                    writer.WriteAttributeString("getScreentip", ControlGetTooltipCallback);
                    writer.WriteAttributeString("getSupertip", ControlGetSupertipCallback);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                // Flush must come before rewinding the stream, otherwise buffered XML is still
                // inside the writer and the read returns a truncated or empty string.
                writer.Flush();

                // Rewind to the start so ReadToEnd returns the whole document rather than nothing
                // from the end position.
                stream.Position = 0;
                System.IO.StreamReader reader = new StreamReader(stream);
                string content = reader.ReadToEnd();

                // For an empty list, the loop writes nothing and the result is just the root menu
                // element with its namespace.
                return content;
            }
        }

        /// <summary>
        /// GL is available for NAV, Business Central and GP sources.
        /// </summary>
        private bool IsJfxGlDataSourceAvailable(DataSourceType defaultDatasourceType)
        {
            // Each DataSourceSettings helper receives the same type, and the || stops at the first
            // one that matches.
            return Services.Shared.Models.DataSourceSettings.IsDataSourceTypeNav(defaultDatasourceType) ||
                Services.Shared.Models.DataSourceSettings.IsDataSourceTypeBusinessCentral(defaultDatasourceType) ||
                Services.Shared.Models.DataSourceSettings.IsDataSourceTypeGp(defaultDatasourceType);
        }

        /// <summary>
        /// Financials, unlike GL, requires NAV or Business Central and excludes GP.
        /// </summary>
        private bool IsFinancialsDataSourceAvailable(DataSourceType defaultDatasourceType)
        {
            return Services.Shared.Models.DataSourceSettings.IsDataSourceTypeNav(defaultDatasourceType) ||
                Services.Shared.Models.DataSourceSettings.IsDataSourceTypeBusinessCentral(defaultDatasourceType);
        }

        /// <summary>
        /// Enablement table for Financials and simulated Financials. Most actions need a completed
        /// Financials registration and a subscription that has not expired; both are read through
        /// the mediator and default to false, so when no answer comes back they are disabled. Any
        /// tag not listed is disabled.
        /// </summary>
        private bool GetControlEnabledJetFinancials(string tag, DataSourceType defaultDataSourceType)
        {
            // No user role is checked anywhere in this table. Design mode matters only for GL and
            // Financials.
            switch (tag)
            {
                // The three mediator calls short-circuit: the subscription status is asked only
                // when registration answers true, and the check-error state only after that.
                case ("CheckError"):
                    return Mediator.Instance.NotifyFunction<bool>(MediatorNotifications.GetFinancialsRegistrationStatus, false) &&
                            !Mediator.Instance.NotifyFunction<bool>(MediatorNotifications.GetSubscriptionExpiredStatus, false) &&
                            Mediator.Instance.NotifyFunction<bool>(MediatorNotifications.GetCheckErrorEnabled, false);
                case ("DesignFast"):
                case (DesignMenuControlId):
                case ("RunLarge"):
                case ("Design"):
                case ("DesignLarge"):
                case ("Company"):
                case ("SettingsMenu"):
                case ("ApplicationSettings"):
                case ("DataSourceSettings"):
                case ("NoDataSourceSettings"):
                    // Design, run, company and settings controls all need registration and an
                    // unexpired subscription. "RunLarge" is the only run tag listed, so "Run",
                    // "RunFromCache" and the split Run button are disabled in these editions.
                    return Mediator.Instance.NotifyFunction<bool>(MediatorNotifications.GetFinancialsRegistrationStatus, false) &&
                            !Mediator.Instance.NotifyFunction<bool>(MediatorNotifications.GetSubscriptionExpiredStatus, false);
                case ("Drilldown"):
                    return Mediator.Instance.NotifyFunction<bool>(MediatorNotifications.GetFinancialsRegistrationStatus, false) &&
                           !Mediator.Instance.NotifyFunction<bool>(MediatorNotifications.GetSubscriptionExpiredStatus, false) &&
                           Mediator.Instance.NotifyFunction<bool>(MediatorNotifications.GetDrilldownButtonEnabled, false);
                case ("HelpMenu"):
                case ("Logging"):
                case ("LicenseActivation"):
                case ("BelroTiaHelp"):
                case ("Login"):
                case ("About"):
                // These are always enabled in Financials editions, but each still has to get past
                // the data-source gate in GetControlEnabled first. Only the ones
                // TagRequiresDataSource exempts work with no data source.
                case ("SimulatingNotification"):
                // The subscription and activation notices stay enabled even when registration is
                // missing or expired, so the user can still act on them.
                case ("SubscriptionExpiringNotification"):
                case ("SubscriptionExpiredNotification"):
                case ("ActivateJetFinancials"):
                case ("UpdateAvailable"):
                    return true;
                // Only the large GL tag is listed. "JfxGl" and the NL, NF and NP buttons fall to
                // the default and are disabled in Financials editions.
                case ("JfxGlLarge"):
                case ("Financials"):
                    // GL and Financials also need the GL analysis feature licence, design mode and
                    // a NAV or Business Central source; GP is not accepted here, unlike
                    // IsJfxGlDataSourceAvailable.
                    return ProductManager.Instance.IsLicensedForFeature(Features.GLAnalysis) && InDesignMode &&
                           IsFinancialsDataSourceAvailable(defaultDataSourceType) &&
                           Mediator.Instance.NotifyFunction<bool>(MediatorNotifications.GetFinancialsRegistrationStatus, false) &&
                           !Mediator.Instance.NotifyFunction<bool>(MediatorNotifications.GetSubscriptionExpiredStatus, false);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds the "expiring" caption. Zero days gives the "today" text; 1 gives the singular
        /// word and any other count the plural, for example 3 gives the format filled with 3 and
        /// "days". The day word is lowercased with ToLower, so current-culture casing rules apply.
        /// Negative counts are not special-cased and take the plural form.
        /// </summary>
        string GetJetFinancialsExpiringMessage(int daysToExpiration)
        {
            if (daysToExpiration == 0)
            {
                return StringResources.ExpiringTodayCaption;
            }

            // For example, 1 gives DayCaption lowercased, while 3 or -2 give DaysCaption
            // lowercased. ExpiringCaption then receives the number as its first argument and the
            // word as its second.
            string dayString = daysToExpiration == 1 ? StringResources.DayCaption.ToLower() :
                StringResources.DaysCaption.ToLower();
            return string.Format(StringResources.ExpiringCaption, daysToExpiration, dayString);
        }

        /// <summary>
        /// Returns false for tags that must work without any data source (help, settings, sign-in,
        /// trial, design), so GetControlEnabled does not disable them when the type is
        /// NullDataSource. Unknown tags default to true, so a new tag is gated on a data source
        /// unless it is added here.
        /// </summary>
        private bool TagRequiresDataSource(string tag)
        {
            switch (tag)
            {
                // Tags listed here skip the gate and stay reachable without a data source. Tags
                // such as "Run", "DataSource", "Company" and "TableBuilder" are not listed, so
                // they reach the default and are gated. "TestConnection" is exempt here, but its
                // own enablement rule still requires a data source.
                case ("LineosDocAssist"):
                case ("UpdateAvailable"):
                case ("OpenLineos"):
                case ("DesignFast"):
                case (DesignMenuControlId):
                case ("CheckError"):
                case ("TrialGroup"):
                case ("ConfigureReportAssist"):
                case ("ActivateJetEssentials"):
                case ("ActivateJetFinancials"):
                case ("NoDataSourceSettings"):
                case ("SettingsMenu"):
                case ("GiveFeedback"):
                case ("DataSourceSettings"):
                case ("UnlockMoreFeatures"):
                case ("TrialButtonExpired"):
                case (TestConnectionControlId):
                case ("BelroTiaHelp"):
                case ("ApplicationSettings"):
                case ("TrialButtonEligible"):
                case ("HelpMenu"):
                case ("LicenseActivation"):
                case ("TrialButtonActive"):
                case ("About"):
                case ("Login"):
                case ("Logging"):
                case ("Logout"):
                case ("Design"):
                case ("Unhide"):
                case ("Unlock"):
                case ("CentralizedSettingsError"):
                case ("RibbonModifiedNotification"):
                case ("SimulatingNotification"):
                case ("DesignLarge"):
                    // "Unlock" and "Unhide" are exempt, while "Snippets", which shares their
                    // enablement rule, is not.
                    return false;
                case ("ReportWizard"):
                case ("Browser"):
                    // For an Express install without an active trial these return false, skipping
                    // the data-source gate so they fall through to the role and edition rules
                    // instead.
                    return ProductManager.Instance.IsTrialActiveOrNotExpress;
                case ("OpenJetHub"):
                case ("Schedule"):
                case ("BatchReportWizard"):
                    // Express and simulated Express skip the data-source gate for these; their own
                    // rules then disable them on Express anyway.
                    return !ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress;
                default:
                    // Generated menu item tags such as "DataSource0" also reach this default, so
                    // they are gated on a data source.
                    return true;
            }
        }
    }
}
