namespace TalbeTia.Properties
{
    using System.Configuration;

    /// <summary>
    /// The window positions and sizes that FormUtility stores, one user-scoped setting each.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Point JfxLocation { get => (System.Drawing.Point)this[nameof(JfxLocation)]; set => this[nameof(JfxLocation)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Size JfxSize { get => (System.Drawing.Size)this[nameof(JfxSize)]; set => this[nameof(JfxSize)] = value; }

        [UserScopedSetting, DefaultSettingValue("Normal")]
        public System.Windows.Forms.FormWindowState JfxWindowState { get => (System.Windows.Forms.FormWindowState)this[nameof(JfxWindowState)]; set => this[nameof(JfxWindowState)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Point ReportOptionDesignerLocation { get => (System.Drawing.Point)this[nameof(ReportOptionDesignerLocation)]; set => this[nameof(ReportOptionDesignerLocation)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Size ReportOptionDesignerSize { get => (System.Drawing.Size)this[nameof(ReportOptionDesignerSize)]; set => this[nameof(ReportOptionDesignerSize)] = value; }

        [UserScopedSetting, DefaultSettingValue("Normal")]
        public System.Windows.WindowState ReportOptionDesignerWindowState { get => (System.Windows.WindowState)this[nameof(ReportOptionDesignerWindowState)]; set => this[nameof(ReportOptionDesignerWindowState)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Point SchedulerLocation { get => (System.Drawing.Point)this[nameof(SchedulerLocation)]; set => this[nameof(SchedulerLocation)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Size SchedulerSize { get => (System.Drawing.Size)this[nameof(SchedulerSize)]; set => this[nameof(SchedulerSize)] = value; }

        [UserScopedSetting, DefaultSettingValue("Normal")]
        public System.Windows.Forms.FormWindowState SchedulerWindowState { get => (System.Windows.Forms.FormWindowState)this[nameof(SchedulerWindowState)]; set => this[nameof(SchedulerWindowState)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SchedulerShowAllTasks { get => (bool)this[nameof(SchedulerShowAllTasks)]; set => this[nameof(SchedulerShowAllTasks)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Point BrowserLocation { get => (System.Drawing.Point)this[nameof(BrowserLocation)]; set => this[nameof(BrowserLocation)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Size BrowserSize { get => (System.Drawing.Size)this[nameof(BrowserSize)]; set => this[nameof(BrowserSize)] = value; }

        [UserScopedSetting, DefaultSettingValue("Normal")]
        public System.Windows.Forms.FormWindowState BrowserWindowState { get => (System.Windows.Forms.FormWindowState)this[nameof(BrowserWindowState)]; set => this[nameof(BrowserWindowState)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double BrowserTableColumnWidth { get => (double)this[nameof(BrowserTableColumnWidth)]; set => this[nameof(BrowserTableColumnWidth)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool BrowserDetailRowExpanded { get => (bool)this[nameof(BrowserDetailRowExpanded)]; set => this[nameof(BrowserDetailRowExpanded)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Point UniversalDrilldownLocation { get => (System.Drawing.Point)this[nameof(UniversalDrilldownLocation)]; set => this[nameof(UniversalDrilldownLocation)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Size UniversalDrilldownSize { get => (System.Drawing.Size)this[nameof(UniversalDrilldownSize)]; set => this[nameof(UniversalDrilldownSize)] = value; }

        [UserScopedSetting, DefaultSettingValue("Normal")]
        public System.Windows.Forms.FormWindowState UniversalDrilldownWindowState { get => (System.Windows.Forms.FormWindowState)this[nameof(UniversalDrilldownWindowState)]; set => this[nameof(UniversalDrilldownWindowState)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Point ReportOptionsLocation { get => (System.Drawing.Point)this[nameof(ReportOptionsLocation)]; set => this[nameof(ReportOptionsLocation)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Size ReportOptionsSize { get => (System.Drawing.Size)this[nameof(ReportOptionsSize)]; set => this[nameof(ReportOptionsSize)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Point ReportWizardLocation { get => (System.Drawing.Point)this[nameof(ReportWizardLocation)]; set => this[nameof(ReportWizardLocation)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Size ReportWizardSize { get => (System.Drawing.Size)this[nameof(ReportWizardSize)]; set => this[nameof(ReportWizardSize)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Size DataSourceSettingsSize { get => (System.Drawing.Size)this[nameof(DataSourceSettingsSize)]; set => this[nameof(DataSourceSettingsSize)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Point SnippetsLocation { get => (System.Drawing.Point)this[nameof(SnippetsLocation)]; set => this[nameof(SnippetsLocation)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Size SnippetsSize { get => (System.Drawing.Size)this[nameof(SnippetsSize)]; set => this[nameof(SnippetsSize)] = value; }

        [UserScopedSetting, DefaultSettingValue("0,0")]
        public System.Windows.Point DashboardBuilderLocation { get => (System.Windows.Point)this[nameof(DashboardBuilderLocation)]; set => this[nameof(DashboardBuilderLocation)] = value; }

        [UserScopedSetting, DefaultSettingValue("0,0")]
        public System.Windows.Size DashboardBuilderSize { get => (System.Windows.Size)this[nameof(DashboardBuilderSize)]; set => this[nameof(DashboardBuilderSize)] = value; }

        [UserScopedSetting, DefaultSettingValue("Normal")]
        public System.Windows.WindowState DashboardBuilderWindowState { get => (System.Windows.WindowState)this[nameof(DashboardBuilderWindowState)]; set => this[nameof(DashboardBuilderWindowState)] = value; }

        [UserScopedSetting, DefaultSettingValue("0,0")]
        public System.Windows.Point FinancialsLocation { get => (System.Windows.Point)this[nameof(FinancialsLocation)]; set => this[nameof(FinancialsLocation)] = value; }

        [UserScopedSetting, DefaultSettingValue("0,0")]
        public System.Windows.Size FinancialsSize { get => (System.Windows.Size)this[nameof(FinancialsSize)]; set => this[nameof(FinancialsSize)] = value; }

        [UserScopedSetting, DefaultSettingValue("Normal")]
        public System.Windows.WindowState FinancialsWindowState { get => (System.Windows.WindowState)this[nameof(FinancialsWindowState)]; set => this[nameof(FinancialsWindowState)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int FinancialsSelectedAccountFields { get => (int)this[nameof(FinancialsSelectedAccountFields)]; set => this[nameof(FinancialsSelectedAccountFields)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Point ConfigureWordExportLocation { get => (System.Drawing.Point)this[nameof(ConfigureWordExportLocation)]; set => this[nameof(ConfigureWordExportLocation)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Size ConfigureWordExportSize { get => (System.Drawing.Size)this[nameof(ConfigureWordExportSize)]; set => this[nameof(ConfigureWordExportSize)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Point GenerateWordExportLocation { get => (System.Drawing.Point)this[nameof(GenerateWordExportLocation)]; set => this[nameof(GenerateWordExportLocation)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public System.Drawing.Size GenerateWordExportSize { get => (System.Drawing.Size)this[nameof(GenerateWordExportSize)]; set => this[nameof(GenerateWordExportSize)] = value; }
    }
}
