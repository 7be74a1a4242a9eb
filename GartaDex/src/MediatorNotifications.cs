/*
 * Lists notification kinds with partly explicit numbers: Message is 0, and values run on from each
 * explicit one, so 3, 4, 8, 10 and 11 belong to no member.
 */
namespace GartaDex
{
    enum MediatorNotifications
    {
        Message,
        GetDefaultDataSourceType,
        CubeDataSourcesExist,
        GetCurrentFunctionDataSourceName = 5,
        GetExcelMajorVersion,
        InstrumentSingeUseFeature,
        LicenseActivation = 9,
        /// <summary>
        /// From GetCheckErrorEnabled at 12 the values rise by one, ending with
        /// DisplayDashboardBuilderActivationWindow at 34; a new member placed above another shifts
        /// every later value.
        /// </summary>
        GetCheckErrorEnabled = 12,
        IsJetFinancialsLicenseExpired,
        IsJetFinancialsActivated,
        IsGLFunctionSelected,
        InsertRows,
        InsertColumns,
        CopyRows,
        CopyColumns,
        ChangeSheetName,
        CopySheet,
        SetDataSourceSettingsEnabled,
        WebClientDateFlowFiltersRemoved,
        BusinessCentralSignIn,
        GetLastUsedExportToWord,
        GetDrilldownButtonEnabled,
        SynapseWithFandSCSignIn,
        SetSettingsEnabled,
        FilterNotSupported,
        // Asked by the Excel add-in (Telrirex) ribbon.
        GetFinancialsRegistrationStatus,
        GetSubscriptionExpiredStatus,
        IsAnalyzerEnabled,
        JfxPeriodNotFound,
        // Asked by the dashboard builder (Telrirex.DashboardBuilder) page to open the licensing window.
        DisplayDashboardBuilderActivationWindow
    }
}
