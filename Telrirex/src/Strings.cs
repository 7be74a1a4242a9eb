namespace Telrirex
{
    /// <summary>
    /// Product names that the ribbon puts into its captions and tooltips.
    /// </summary>
    internal static class Strings
    {
        public const string BelroTia = "BelroTia";
        public const string BelroTiaFinancials = "BelroTia Financials";
        public const string JetBasics = "BelroTia Basics";
        public const string JetBudgets = "BelroTia Budgets";
        public const string JetHub = "BelroTia Hub";
        public const string JetTelemetry = "BelroTia Telemetry";
        public const string PrinoRio = "PrinoRio";
    }
}
