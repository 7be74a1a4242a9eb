/*
 * Builds the ribbon's group and button descriptions, plus the bit masks that decide which buttons
 * start visible and which the user may hide, all from the live license state in ProductManager.
 * Groups caches a list of nine RibbonGroupInfo objects. Each button in them gets its default-shown
 * flag from IsItemShownByDefault, which tests the item's bit against ItemsShownByDefault, so those
 * flags reflect the license state at the time the list was built. The masks themselves are not
 * cached and are recomputed on every read. IsVisibilityEditable applies its own per-item license
 * rules, and the nested Tags class holds the string identifiers, nine of which are used here as
 * group tags.
 */
using System;
using System.Collections.Generic;
using GartaDex;
using GartaDex.Resources;

namespace TalbeTia
{
    /// <summary>
    /// Describes the ribbon layout: groups, default visibility per license and trial state, and
    /// which buttons the user may hide.
    /// </summary>
    internal static class RibbonInfo
    {
        /// <summary>
        /// Both add-in file names are matched only as suffixes by IsTelrirexXlamLink and
        /// IsTelrirexXllLink below. Changing either value changes which links those methods accept.
        /// </summary>
        public const string XlamName = "BelroTia.xlam";
        public const string XllName = "BelroTia.xll";
        public const string MenuAction = "TelrirexMenu";

        /// <summary>
        /// Holds the cached group list shared by every read of Groups. It stays null until the
        /// first read builds it, and a rebuild replaces it with a new list rather than editing the
        /// old one.
        /// </summary>
        private static List<RibbonGroupInfo> myGroups;

        public static IEnumerable<RibbonGroupInfo> Groups
        {
            get
            {
                // The cached list is rebuilt when the budgeting license has changed since the last
                // build, because the Telrirex Hub group adds or drops the budget buttons. Other
                // license changes do not trigger a rebuild.
                if (myGroups == null || ProductManager.Instance.IsBudgetingLicensed ^ IsBudgetingLicensed)
                {
                    // The XOR is true only when the two flags differ. For example, groups built
                    // while budgeting was unlicensed record false; once ProductManager reports
                    // true, true ^ false is true, so the list is rebuilt and the Telrirex Hub
                    // group grows from two buttons to four.
                    myGroups = new List<RibbonGroupInfo>
                    {
                        new RibbonGroupInfo(StringResources.AccountCaption, Tags.Account, GetLoginGroupRibbonItems()),
                        new RibbonGroupInfo(StringResources.ModeCaption, Tags.Mode, GetModeGroupRibbonItems()),
                        new RibbonGroupInfo(StringResources.ReportCaption, Tags.ReportGroup, GetReportGroupRibbonItems()),
                        new RibbonGroupInfo(StringResources.ToolsCaption, Tags.Tools, GetToolsGroupRibbonItems()),
                        new RibbonGroupInfo("Telrirex Hub", Tags.TelrirexHub, GetTelrirexHubGroupRibbonItems()),
                        new RibbonGroupInfo("Reports Center", Tags.ReportsCenter, GetReportsCenterGroupRibbonItems()),
                        new RibbonGroupInfo(StringResources.DistributionCaption, Tags.Distribution, GetDistributionCaptionGroupRibbonItems()),
                        new RibbonGroupInfo(StringResources.SettingsCaption, Tags.Settings, GetSettingsGroupRibbonItems()),
                        new RibbonGroupInfo(StringResources.InformationCaption, Tags.Information, GetInformationGroupRibbonItems())
                    };

                    // Recorded after building, so the next call compares against the state the
                    // cached groups were built for.
                    IsBudgetingLicensed = ProductManager.Instance.IsBudgetingLicensed;
                }

                // Each call returns the same list instance until a rebuild. The default-shown
                // flags inside it therefore keep the Express, trial and Financials state seen when
                // the list was built.
                return myGroups;
            }
        }

        /// <summary>
        /// Bit mask of RibbonItems shown when the user has no saved choice. It is recomputed on
        /// each read from the current license state.
        /// </summary>
        public static Int64 ItemsShownByDefault
        {
            get
            {
                // These bits are included in every license state. Unlock, Unhide, PurgeCache,
                // Quote, UserData and Login are absent, so their buttons are built with a
                // default-shown flag of false.
                RibbonItems items =
                    RibbonItems.Design
                    | RibbonItems.Report
                    | RibbonItems.Refresh
                    | RibbonItems.FunctionWizard
                    | RibbonItems.ReportWizard
                    | RibbonItems.TableBuilder
                    | RibbonItems.Browser
                    | RibbonItems.Drilldown
                    | RibbonItems.CheckError
                    | RibbonItems.Schedule
                    | RibbonItems.Settings
                    | RibbonItems.DefaultDataSource
                    | RibbonItems.DefaultCompany
                    | RibbonItems.TestConnection
                    | RibbonItems.ActivateTelrirexProfessional
                    | RibbonItems.Help
                    | RibbonItems.JfxGL
                    | RibbonItems.RunInBackground
                    | RibbonItems.Run
                    | RibbonItems.SaveInBudget
                    | RibbonItems.SubmitToBudget
                    | RibbonItems.OpenTelrirexHub
                    | RibbonItems.BatchReportWizard
                    | RibbonItems.LineosDocAssist
                    | RibbonItems.UploadReportsCenter
                    | RibbonItems.AccessReportsCenter;

                // The three Jfx N buttons are added only outside Financials, real or simulated,
                // and only when trial-eligible or not Express.
                if (!ProductManager.Instance.IsTelrirexFinancials && !ProductManager.Instance.IsSimulatedFinancials)
                {
                    // For example, Express during a trial whose TrialType is not PreTrial gets
                    // none of the three Jfx N bits. Express in PreTrial gets them, and so does any
                    // non-Express license, provided the Financials check above passed.
                    if (ProductManager.Instance.TrialType == TrialType.PreTrial || !ProductManager.Instance.IsExpress)
                    {
                        // JfxGL is already in the base set, so only these three N variants depend
                        // on the license checks.
                        items |= RibbonItems.JfxNL | RibbonItems.JfxNF | RibbonItems.JfxNP;
                    }
                }

                // The full-product tools are added only when Express is neither licensed nor
                // simulated.
                if (!ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress)
                {
                    // For example, a full license with Express not simulated gets these six bits.
                    // Simulated Express drops them even when the real license is not Express.
                    items |= RibbonItems.Financials | RibbonItems.ReportOptions | RibbonItems.Snippets | RibbonItems.PivotTable | RibbonItems.Upload | RibbonItems.ExportToWord;
                }

                // RibbonItems has long as its underlying type, so this cast keeps every bit,
                // including TestConnection's high bit 0x100000000000.
                return (Int64)items;
            }
        }

        /// <summary>
        /// Reduced set used when the platform token is invalid: only Settings, Help and Login, so
        /// the user can sign in again.
        /// </summary>
        public static Int64 ItemsShownByDefaultPlatformInvalidToken
        {
            get
            {
                // Login appears in this set and not in ItemsShownByDefault, while Design, Run and
                // the other tools are left out.
                RibbonItems items =
                    RibbonItems.Settings
                    | RibbonItems.Help
                    | RibbonItems.Login;

                // Recomputed on each read like the main mask, although this set has no
                // license-dependent parts.
                return (Int64)items;
            }
        }

        /// <summary>
        /// Items introduced after the original default set. For Express the upload, options,
        /// Financials and Word export bits are left out by OR-ing zero.
        /// </summary>
        public static Int64 NewDefaultItems => (Int64)(RibbonItems.JfxNL | RibbonItems.JfxNF | RibbonItems.JfxNP | RibbonItems.JfxGL | RibbonItems.RunInBackground | RibbonItems.Run | RibbonItems.SaveInBudget | RibbonItems.SubmitToBudget
                                               | RibbonItems.OpenTelrirexHub | RibbonItems.BatchReportWizard | RibbonItems.LineosDocAssist
                                               | (ProductManager.Instance.IsExpress
                                                   ? 0
                                                   : (RibbonItems.Upload | RibbonItems.ReportOptions | RibbonItems.Financials | RibbonItems.ExportToWord)));

        /// <summary>
        /// Records the budgeting license state that the cached groups were built for. It starts
        /// false and is updated only after a rebuild in Groups.
        /// </summary>
        private static Boolean IsBudgetingLicensed { get; set; }

        /// <summary>
        /// Tells whether the user may toggle an item's visibility. Core items such as Login, Run,
        /// Refresh, Settings, activation and Help can never be hidden; others depend on license.
        /// </summary>
        public static Boolean IsVisibilityEditable(RibbonItems item)
        {
            // Items are tested one at a time, not as combined masks. A value with several bits set
            // matches no case and falls through to the default, which returns true.
            switch (item)
            {
                case RibbonItems.Login:
                case RibbonItems.Run:
                case RibbonItems.Refresh:
                case RibbonItems.Settings:
                case RibbonItems.ActivateTelrirexProfessional:
                case RibbonItems.Help:
                {
                    return false;
                }

                // ReportWizard, TableBuilder and Browser share the Jfx N rule here, yet they are
                // in the default mask for every license. In Express after PreTrial they are
                // therefore shown by default but cannot be hidden.
                case RibbonItems.ReportWizard:
                case RibbonItems.TableBuilder:
                case RibbonItems.Browser:
                case RibbonItems.JfxNL:
                case RibbonItems.JfxNF:
                case RibbonItems.JfxNP:
                {
                    // Same rule as for adding the Jfx N buttons by default: trial-eligible or not
                    // Express.
                    return ProductManager.Instance.TrialType == TrialType.PreTrial || !ProductManager.Instance.IsExpress;
                }

                // Schedule, OpenTelrirexHub and BatchReportWizard are in the default mask in every
                // license state. Under Express or simulated Express they are therefore shown by
                // default, and the user cannot hide them.
                case RibbonItems.Upload:
                case RibbonItems.ExportToWord:
                case RibbonItems.OpenTelrirexHub:
                case RibbonItems.BatchReportWizard:
                case RibbonItems.ReportOptions:
                case RibbonItems.Snippets:
                case RibbonItems.PivotTable:
                case RibbonItems.Schedule:
                case RibbonItems.Financials:
                {
                    return !ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress;
                }

                // For example, with the platform setting on and a full, unsimulated license this
                // returns true; with the platform setting off it returns false whatever the
                // license.
                case RibbonItems.LineosDocAssist:
                {
                    // Also requires the platform setting in addition to a non-Express license.
                    return TelrirexSettings.Instance.Platform && !ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress;
                }

                // Among others, this covers StartTrial, Quote, UserData and the sub-menu bits such
                // as RunFromCache and DesktopVisibility.
                default:
                {
                    // Any item not listed, such as Design or Unlock, is always editable.
                    return true;
                }
            }
        }

        /// <summary>
        /// Matches by file-name suffix, ignoring case, so a full path or link to the add-in file
        /// matches. Null throws.
        /// </summary>
        public static Boolean IsTelrirexXlamLink(String link)
        {
            // A null link is rejected here with ArgumentNullException instead of being passed on
            // to EndsWith.
            if (link == null)
            {
                throw new ArgumentNullException(nameof(link));
            }

            // For example, a path ending in belrotia.XLAM matches. So does any name that merely
            // ends with the same text, such as OldBelroTia.xlam, while an empty string returns
            // false.
            return link.EndsWith(XlamName, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Applies the same suffix test as IsTelrirexXlamLink, using XllName and the same
        /// case-insensitive invariant comparison; a null link throws ArgumentNullException.
        /// </summary>
        public static Boolean IsTelrirexXllLink(String link)
        {
            if (link == null)
            {
                throw new ArgumentNullException(nameof(link));
            }

            return link.EndsWith(XllName, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Checks the bit against the current default mask; for example, Run is 0x200000000 and is
        /// always in the mask.
        /// </summary>
        private static Boolean IsItemShownByDefault(RibbonItems item)
        {
            // Each call rebuilds the whole default mask from ProductManager. For example, Quote is
            // 0x4000 and is not in the mask, so the AND is 0 and the item is reported as hidden by
            // default.
            return (ItemsShownByDefault & (Int64)item) != 0;
        }

        /// <summary>
        /// The item lists below fix both membership and button order within each group; Equals on
        /// groups depends on that order.
        /// </summary>
        private static IEnumerable<RibbonItemInfo> GetLoginGroupRibbonItems()
        {
            // The Account group's only button is Login. Login is missing from ItemsShownByDefault,
            // so this item is always built with a default flag of false, and IsVisibilityEditable
            // never lets the user change it.
            return new List<RibbonItemInfo>
            {
                new RibbonItemInfo(StringResources.LoginBtnCaption, RibbonItems.Login, IsItemShownByDefault(RibbonItems.Login))
            };
        }

        /// <summary>
        /// The Mode group holds only Design, which is in the base mask and falls under the default
        /// editable case, so it starts shown and the user can hide it.
        /// </summary>
        private static IEnumerable<RibbonItemInfo> GetModeGroupRibbonItems()
        {
            return new List<RibbonItemInfo>
            {
                new RibbonItemInfo(StringResources.DesignCaption, RibbonItems.Design, IsItemShownByDefault(RibbonItems.Design))
            };
        }

        /// <summary>
        /// Run, Drilldown and CheckError start shown. Unlock, Unhide and PurgeCache start hidden,
        /// and all three stay user-editable through the default case.
        /// </summary>
        private static IEnumerable<RibbonItemInfo> GetReportGroupRibbonItems()
        {
            return new List<RibbonItemInfo>
            {
                new RibbonItemInfo(StringResources.RunCaption, RibbonItems.Run, IsItemShownByDefault(RibbonItems.Run)),
                new RibbonItemInfo(StringResources.DrilldownCaption, RibbonItems.Drilldown, IsItemShownByDefault(RibbonItems.Drilldown)),
                new RibbonItemInfo(StringResources.CheckErrorCaption, RibbonItems.CheckError, IsItemShownByDefault(RibbonItems.CheckError)),
                new RibbonItemInfo(StringResources.UnlockCaption, RibbonItems.Unlock, IsItemShownByDefault(RibbonItems.Unlock)),
                new RibbonItemInfo(StringResources.UnhideCaption, RibbonItems.Unhide, IsItemShownByDefault(RibbonItems.Unhide)),
                new RibbonItemInfo(StringResources.PurgeCacheCaption, RibbonItems.PurgeCache, IsItemShownByDefault(RibbonItems.PurgeCache))
            };
        }

        /// <summary>
        /// Ten buttons in fixed order. Financials, ReportOptions, Snippets and PivotTable start
        /// shown only when Express is neither licensed nor simulated, Quote and UserData always
        /// start hidden, and the wizard, builder and browser buttons always start shown.
        /// </summary>
        private static IEnumerable<RibbonItemInfo> GetToolsGroupRibbonItems()
        {
            return new List<RibbonItemInfo>
            {
                new RibbonItemInfo(StringResources.JfxFunctionWizardCaption, RibbonItems.FunctionWizard, IsItemShownByDefault(RibbonItems.FunctionWizard)),
                new RibbonItemInfo(StringResources.FastFinancialsCaption, RibbonItems.Financials, IsItemShownByDefault(RibbonItems.Financials)),
                new RibbonItemInfo(StringResources.ReportOptionsCaption, RibbonItems.ReportOptions, IsItemShownByDefault(RibbonItems.ReportOptions)),
                new RibbonItemInfo(StringResources.ReportWizardCaption, RibbonItems.ReportWizard, IsItemShownByDefault(RibbonItems.ReportWizard)),
                new RibbonItemInfo(StringResources.TableBuilderCaption, RibbonItems.TableBuilder, IsItemShownByDefault(RibbonItems.TableBuilder)),
                new RibbonItemInfo(StringResources.BrowserCaption, RibbonItems.Browser, IsItemShownByDefault(RibbonItems.Browser)),
                new RibbonItemInfo(StringResources.SnippetsCaption, RibbonItems.Snippets, IsItemShownByDefault(RibbonItems.Snippets)),
                new RibbonItemInfo(StringResources.PivotTableCaption, RibbonItems.PivotTable, IsItemShownByDefault(RibbonItems.PivotTable)),
                new RibbonItemInfo(StringResources.QuoteCaption, RibbonItems.Quote, IsItemShownByDefault(RibbonItems.Quote)),
                new RibbonItemInfo(StringResources.UserDataCaption, RibbonItems.UserData, IsItemShownByDefault(RibbonItems.UserData))
            };
        }

        private static IEnumerable<RibbonItemInfo> GetTelrirexHubGroupRibbonItems()
        {
            // Upload comes first and OpenTelrirexHub last, whatever the budgeting state. Only the
            // two budget buttons between them vary.
            var telrirexHubGroup = new List<RibbonItemInfo>
            {
                new RibbonItemInfo(StringResources.UploadCaption, RibbonItems.Upload, IsItemShownByDefault(RibbonItems.Upload))
            };

            // The budget buttons exist only when budgeting is licensed. This is why Groups
            // rebuilds when that flag changes.
            if (ProductManager.Instance.IsBudgetingLicensed)
            {
                // SaveInBudget is added before SubmitToBudget, which fixes their order inside the
                // group. Both bits are in the base mask, so whenever the two buttons exist they
                // start shown.
                telrirexHubGroup.Add(new RibbonItemInfo(StringResources.SaveInBudgetCaption, RibbonItems.SaveInBudget, IsItemShownByDefault(RibbonItems.SaveInBudget)));
                telrirexHubGroup.Add(new RibbonItemInfo(StringResources.SubmitToBudgetCaption, RibbonItems.SubmitToBudget, IsItemShownByDefault(RibbonItems.SubmitToBudget)));
            }

            // The product name is passed as the format argument of the caption resource, so the
            // caption text depends on where that resource places its placeholder.
            telrirexHubGroup.Add(new RibbonItemInfo(String.Format(StringResources.OpenTelrirexHubCaption, "Telrirex Hub"), RibbonItems.OpenTelrirexHub, IsItemShownByDefault(RibbonItems.OpenTelrirexHub)));

            // The group has four items when budgeting is licensed and two when it is not.
            return telrirexHubGroup;
        }

        private static IEnumerable<RibbonItemInfo> GetReportsCenterGroupRibbonItems()
        {
            // Both captions are format strings that take the group name as their argument. Both
            // bits are in the base mask, so the two buttons start shown in every license state.
            return new List<RibbonItemInfo>
            {
                new RibbonItemInfo(String.Format(StringResources.UploadReportsCenterCaption, "Reports Center"), RibbonItems.UploadReportsCenter, IsItemShownByDefault(RibbonItems.UploadReportsCenter)),
                new RibbonItemInfo(String.Format(StringResources.AccessReportsCenterCaption, "Reports Center"), RibbonItems.AccessReportsCenter, IsItemShownByDefault(RibbonItems.AccessReportsCenter))
            };
        }

        private static IEnumerable<RibbonItemInfo> GetDistributionCaptionGroupRibbonItems()
        {
            // Schedule and BatchReportWizard always start shown, while ExportToWord starts shown
            // only outside both Express and simulated Express.
            return new List<RibbonItemInfo>
            {
                new RibbonItemInfo(StringResources.ScheduleCaption, RibbonItems.Schedule, IsItemShownByDefault(RibbonItems.Schedule)),
                new RibbonItemInfo(StringResources.BatchReportWizardCaption, RibbonItems.BatchReportWizard, IsItemShownByDefault(RibbonItems.BatchReportWizard)),
                new RibbonItemInfo(StringResources.ExportToWordCaption, RibbonItems.ExportToWord, IsItemShownByDefault(RibbonItems.ExportToWord))
            };
        }

        private static IEnumerable<RibbonItemInfo> GetSettingsGroupRibbonItems()
        {
            // The list is built step by step because whether its first item exists depends on the
            // license.
            var settingsGroup = new List<RibbonItemInfo>();

            // Express has no default data source button, so this group then starts with Default
            // Company.
            if (!ProductManager.Instance.IsExpress)
            {
                // Only IsExpress is checked here, so simulated Express on a full license still
                // gets the data source button.
                settingsGroup.Add(new RibbonItemInfo(StringResources.DefaultDataSourceCaption, RibbonItems.DefaultDataSource, IsItemShownByDefault(RibbonItems.DefaultDataSource)));
            }

            // These three are added in every license state. Express therefore ends with three
            // items and every other license with four.
            settingsGroup.Add(new RibbonItemInfo(StringResources.DefaultCompanyCaption, RibbonItems.DefaultCompany, IsItemShownByDefault(RibbonItems.DefaultCompany)));
            settingsGroup.Add(new RibbonItemInfo(StringResources.TestConnectionCaption, RibbonItems.TestConnection, IsItemShownByDefault(RibbonItems.TestConnection)));
            settingsGroup.Add(new RibbonItemInfo(StringResources.SettingsCaption, RibbonItems.Settings, IsItemShownByDefault(RibbonItems.Settings)));

            return settingsGroup;
        }

        private static IEnumerable<RibbonItemInfo> GetInformationGroupRibbonItems()
        {
            // Activation and Help cannot be hidden by the user. LineosDocAssist is in the base
            // mask, so it starts shown even when IsVisibilityEditable reports it as locked.
            return new List<RibbonItemInfo>
            {
                new RibbonItemInfo(String.Format(StringResources.ActivateTelrirexProfessionalCaption, "Telrirex Reports"), RibbonItems.ActivateTelrirexProfessional, IsItemShownByDefault(RibbonItems.ActivateTelrirexProfessional)),
                new RibbonItemInfo(StringResources.HelpCaption, RibbonItems.Help, IsItemShownByDefault(RibbonItems.Help)),
                new RibbonItemInfo(StringResources.LineosCaption, RibbonItems.LineosDocAssist, IsItemShownByDefault(RibbonItems.LineosDocAssist))
            };
        }

        /// <summary>
        /// Holds string identifiers grouped by ribbon area; this file reads only the nine group
        /// tags passed to RibbonGroupInfo. Most values match their constant names, except BelroTia
        /// and Quote.
        /// </summary>
        public class Tags
        {
            public const String BelroTia = "Telrirex Reports";
            public const String Notifications = "Notifications";
            public const String Logging = "Logging";

            public const String Account = "Account";
            public const String Login = "Login";
            public const String Logout = "Logout";
            
            public const String CentralizedSettingsError = "CentralizedSettingsError";
            public const String RibbonModifiedNotification = "RibbonModifiedNotification";
            public const String SimulatingNotification = "SimulatingNotification";

            public const String Mode = "Mode";
            public const String Design = "Design";
            public const String DesignLarge = "DesignLarge";
            public const String MenuDesign = "MenuDesign";
            public const String DesignFast = "DesignFast";
            public const String SplitDesign = "SplitDesign";
            public const String GoToDesign = "GoToDesign";

            public const String ReportGroup = "ReportGroup";

            public const String SplitRun = "SplitRun";
            public const String SplitRunLarge = "SplitRunLarge";
            public const String RunFromCache = "RunFromCache";
            public const String RunFromCacheLarge = "RunFromCacheLarge";
            public const String Run = "Run";
            public const String RunLarge = "RunLarge";
            public const String RunInBackground = "RunInBackground";
            public const String RunInBackgroundLarge = "RunInBackgroundLarge";

            public const String Drilldown = "Drilldown";
            public const String CheckError = "CheckError";

            public const String Unlock = "Unlock";
            public const String Unhide = "Unhide";
            public const String PurgeCache = "PurgeCache";

            public const String Tools = "Tools";

            public const String SplitJfx = "SplitJfx";
            public const String JfxLarge = "JfxLarge";
            /// <summary>
            /// Spelled with a lower-case second letter, unlike RibbonItems.JfxNL. The tag and the
            /// enum member are separate identifiers, and nothing in this file maps one to the
            /// other.
            /// </summary>
            public const String JfxNl = "JfxNl";
            public const String JfxNf = "JfxNf";
            public const String JfxNp = "JfxNp";
            public const String JfxGl = "JfxGl";
            public const String JfxNlLarge = "JfxNlLarge";
            public const String JfxNfLarge = "JfxNfLarge";
            public const String JfxNpLarge = "JfxNpLarge";
            public const String JfxGlLarge = "JfxGlLarge";

            public const String Financials = "Financials";

            public const String ReportOptions = "ReportOptions";

            public const String ReportWizard = "ReportWizard";
            public const String TableBuilder = "TableBuilder";
            public const String Browser = "Browser";
            public const String Snippets = "Snippets";

            public const String SplitPivotTable = "SplitPivotTable";
            public const String PivotTableLarge = "PivotTableLarge";
            public const String PivotTable = "PivotTable";
            public const String PivotChart = "PivotChart";
            public const String PivotUpdateDataSources = "PivotUpdateDataSources";

            public const String SplitQuote = "SplitQuote";
            public const String QuoteLarge = "QuoteLarge";
            /// <summary>
            /// The value is QuoteMenu, not Quote, so any code that compares against the string must
            /// use QuoteMenu.
            /// </summary>
            public const String Quote = "QuoteMenu";
            public const String QuoteGlobal = "QuoteGlobal";
            public const String Unquote = "Unquote";
            public const String UserData = "UserData";

            public const String Upload = "Upload";

            public const String PurgeRun = "PurgeRun";
            public const String PurgeRunFromCache = "PurgeRunFromCache";
            public const String PurgeDesign = "PurgeDesign";

            public const String Distribution = "Distribution";
            public const String PublishToService = "PublishToService";
            public const String Publish = "Publish";
            public const String PublishDelete = "PublishDelete";
            public const String Schedule = "Schedule";

            public const String BatchReportWizard = "BatchReportWizard";

            public const String Settings = "Settings";
            public const String NoDataSourceSettings = "NoDataSourceSettings";
            public const String DataSource = "DataSource";
            public const String Company = "Company";
            public const String TestConnection = "TestConnection";
            public const String SettingsMenu = "SettingsMenu";
            public const String ApplicationSettings = "ApplicationSettings";
            public const String DataSourceSettings = "DataSourceSettings";
            public const String SharedDataSourceSettings = "SharedDataSourceSettings";

            public const String Information = "Information";
            public const String ActivateTelrirexEssentials = "ActivateTelrirexEssentials";
            public const String HelpMenu = "HelpMenu";
            public const String LicenseActivation = "LicenseActivation";
            public const String BelroTiaHelp = "BelroTiaHelp";
            public const String GiveFeedback = "GiveFeedback";
            public const String About = "About";

            public const String ReportModeNotification = "ReportModeNotification";
            public const String ReportModeNotificationLabel = "ReportModeNotificationLabel";

            public const String Subscription = "Subscription";
            public const String ActivateTelrirexFinancials = "ActivateTelrirexFinancials";
            public const String SubscriptionExpiredNotification = "SubscriptionExpiredNotification";
            public const String SubscriptionExpiringNotification = "SubscriptionExpiringNotification";

            public const String AddInUninstall = "AddInUninstall";

            public const String Tab = "Tab";
            /// <summary>
            /// TelrirexHub and ReportsCenter are group tags used in Groups. The other constants in
            /// this block are not read in this file.
            /// </summary>
            public const String TelrirexHub = "TelrirexHub";
            public const String ReportsCenter = "ReportsCenter";
            public const String UploadReportsCenter = "UploadReportsCenter";
            public const String AccessReportsCenter = "AccessReportsCenter";
            public const String SaveInBudget = "SaveInBudget";
            public const String SubmitToBudget = "SubmitToBudget";
            public const String UpdateAvailable = "UpdateAvailable";

            public const String SplitExportToWord = "SplitExportToWord";
            public const String ExportToWordLarge = "ExportToWordLarge";
            public const String ConfigureWordExportLarge = "ConfigureWordExportLarge";
            public const String ConfigureWordExport = "ConfigureWordExport";
            public const String GenerateWordLarge = "GenerateWordLarge";
            public const String GenerateWord = "GenerateWord";

            public const String UnlockMoreFeatures = "UnlockMoreFeatures";
            public const String Upgrade = "Upgrade";
            public const String OpenTelrirexHub = "OpenTelrirexHub";

            public const String TrialGroup = "TrialGroup";
            public const String TrialButtonEligible = "TrialButtonEligible";
            public const String TrialButtonActive = "TrialButtonActive";
            public const String TrialButtonExpired = "TrialButtonExpired";

            public const String AnalyzeWithLineos = "AnalyzeWithLineos";
            public const String LineosDocAssist = "LineosDocAssist";
            public const String OpenLineos = "OpenLineos";
            public const String ConfigureReportAssist = "ConfigureReportAssist";
            public const String SplitLineos = "SplitLineos";
        }
    }
}
