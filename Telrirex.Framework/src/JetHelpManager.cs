/*
 * Builds help-page URLs from a help topic and the current product edition, and opens them.
 * ShowHelp logs a click telemetry event and then starts the URL produced by GetHelpUrl. GetHelpUrl
 * joins the "Help_" prefix, a product fragment, an underscore and the topic's page name into the
 * path on a fixed host. For the Express edition the product fragment depends on whether the
 * default data source is GP, and every other edition uses the Professional fragment. Topics with
 * no mapping fall back to the About page.
 */
using TalbeTia;
using GartaDex;
using Telrirex.Telemetry.Models;
using System;
using System.Diagnostics;
using System.Text;

namespace Telrirex.Framework
{
    internal static class JetHelpManager
    {
        #region Fragment Constants

        /// <summary>
        /// Prefix for every help path; the product and topic fragments are appended after it.
        /// </summary>
        private const string GoTopicHelpFragment = "Help_";
        private const string NavExpressFragment = "ExpressNav";
        private const string GpExpressFragment = "ExpressGP";
        private const string ProfessionalFragment = "Professional";

        private const string DefaultPageName = "index";
        private const string NavGLFilename = "DynamicsNAVGLFunction";
        private const string GpGLFilename = "DynamicsGPGLFunction";
        private const string BudgetGLFilename = "BudgetGLFunction";
        private const string NFFilename = "NFFunction";
        private const string NLFilename = "NLFunction";
        private const string NPFilename = "NPFunction";
        private const string BrowserFilename = "Browser";
        private const string AboutFilename = "AboutJet";
        private const string SchedulerFilename = "JetScheduler";
        private const string CreatingScheduledTaskFilename = "CreatingorEditingaTask";
        private const string ReportWizardFilename = "ReportWizard";
        private const string ReportOptionsFilename = "ReportOptions";
        private const string SnippetsFilename = "Snippets";
        private const string ApplicationSettingsFilename = "ApplicationSettings";
        private const string DataSourceSettingsFilename = "DataSourceSettings";
        private const string GridDrilldownFilename = "GridDrilldown";
        private const string FilteringFilename = "Filtering";
        private const string TableBuilderFilename = "TableBuilder";

        #endregion

        public static void ShowHelp(JetHelpTopics topic = JetHelpTopics.About)
        {
            // The event name is built from the topic's enum name, so each topic gets its own click
            // event, such as Help_Filtering.
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent($"Help_{topic}", false), false);
            // The telemetry log comes before the page is opened.
            Process.Start(new ProcessStartInfo(GetHelpUrl(topic)));
        }

        public static string GetHelpUrl(JetHelpTopics topic)
        {
            // For example, a Professional edition with topic NF gives
            // "Help_Professional_NFFunction", and Express with a GP default source and topic
            // Browser gives "Help_ExpressGP_Browser".
            var productLandingPage = new StringBuilder(GoTopicHelpFragment);
            productLandingPage.Append(GetProductFragment(ProductManager.Instance.EditionType));
            productLandingPage.Append("_");
            productLandingPage.Append(GetGoTopicFragment(topic));
            
            // Setting Path replaces only the path part of the fixed base address; the fragments
            // hold only letters and underscores, so no escaping changes them.
            var builder = new UriBuilder("https://go.helpdocs.example/")
            {
                Path = productLandingPage.ToString()
            };

            return builder.Uri.ToString();
        }

        private static string GetProductFragment(EditionType edition)
        {
            if (edition == EditionType.Express)
            {
                // Express editions pick ExpressGP only when the default data source is GP; any
                // other default source, not just NAV, gets ExpressNav.
                return !JetDataSourceSettings.DataSources.Default.IsGpDataSource ? NavExpressFragment : GpExpressFragment;
            }
            // Reached by every edition other than Express.
            return ProfessionalFragment;
        }

        private static string GetGoTopicFragment(JetHelpTopics topic)
        {
            // Each topic maps to one page-name constant; the enum name and the page name often
            // differ, for example NavGL maps to DynamicsNAVGLFunction.
            switch (topic)
            {
                case JetHelpTopics.NavGL:
                    return NavGLFilename;

                case JetHelpTopics.GpGL:
                    return GpGLFilename;

                case JetHelpTopics.NF:
                    return NFFilename;

                case JetHelpTopics.NL:
                    return NLFilename;

                case JetHelpTopics.NP:
                    return NPFilename;

                case JetHelpTopics.Browser:
                    return BrowserFilename;

                case JetHelpTopics.About:
                    return AboutFilename;

                case JetHelpTopics.Scheduler:
                    return SchedulerFilename;

                case JetHelpTopics.CreatingScheduledTask:
                    return CreatingScheduledTaskFilename;

                case JetHelpTopics.ReportWizard:
                    return ReportWizardFilename;

                case JetHelpTopics.ReportOptions:
                    return ReportOptionsFilename;

                case JetHelpTopics.Snippets:
                    return SnippetsFilename;

                case JetHelpTopics.ApplicationSettings:
                    return ApplicationSettingsFilename;

                case JetHelpTopics.DataSourceSettings:
                    return DataSourceSettingsFilename;

                case JetHelpTopics.GridDrilldown:
                    return GridDrilldownFilename;

                case JetHelpTopics.Filtering:
                    return FilteringFilename;

                case JetHelpTopics.TableBuilder:
                    return TableBuilderFilename;
                
                case JetHelpTopics.BudgetGL:
                    return BudgetGLFilename;

                default:
                    // Topics with no case fall back to the About page, which is also ShowHelp's
                    // default topic.
                    return AboutFilename;
            }
        }
    }
}
