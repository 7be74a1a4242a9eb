/*
 * Help topic numbers, counting up from NavGL at 0 except where a value is pinned.
 */
namespace Telrirex.Framework
{
	internal enum JetHelpTopics
	{
		NavGL = 0,
		GpGL,
        NF,
        NL,
        NP,
        Browser,
        About,
        Scheduler,
        CreatingScheduledTask,
        ReportWizard,
        ReportOptions,
        /// <summary>
        /// Pinned to 12, so 11 has no topic and BudgetGL comes out as 18.
        /// </summary>
        Snippets = 12,
        ApplicationSettings,
        DataSourceSettings,
        GridDrilldown,
        Filtering,
        TableBuilder,
        BudgetGL
	}
}
