namespace GartaDex.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class StringResources {
        
        public static string ErrorCaption {
            get {
                return ResourceManager.GetString("ErrorCaption", resourceCulture);
            }
        }
        
        public static string ErrorConnectingToDataSourceCheckSettingsCaption {
            get {
                return ResourceManager.GetString("ErrorConnectingToDataSourceCheckSettingsCaption", resourceCulture);
            }
        }
        
        public static string ErroredCaption {
            get {
                return ResourceManager.GetString("ErroredCaption", resourceCulture);
            }
        }
        
        public static string ErroredMenuCaption {
            get {
                return ResourceManager.GetString("ErroredMenuCaption", resourceCulture);
            }
        }
        
        public static string ErrorLogRecipientsCaption {
            get {
                return ResourceManager.GetString("ErrorLogRecipientsCaption", resourceCulture);
            }
        }
        
        public static string ErrorLogRecipientsRequiredMessage {
            get {
                return ResourceManager.GetString("ErrorLogRecipientsRequiredMessage", resourceCulture);
            }
        }
        
        public static string ErrorMessageCaption {
            get {
                return ResourceManager.GetString("ErrorMessageCaption", resourceCulture);
            }
        }
        
        public static string ErrorProcessingRequestMessage {
            get {
                return ResourceManager.GetString("ErrorProcessingRequestMessage", resourceCulture);
            }
        }
        
        public static string ErrorRetrievingDatabaseNamesMessage {
            get {
                return ResourceManager.GetString("ErrorRetrievingDatabaseNamesMessage", resourceCulture);
            }
        }
        
        public static string ErrorWindowUnexpectedErrorMessage {
            get {
                return ResourceManager.GetString("ErrorWindowUnexpectedErrorMessage", resourceCulture);
            }
        }
        
        public static string EscapePercentPrefixPropertyCaption {
            get {
                return ResourceManager.GetString("EscapePercentPrefixPropertyCaption", resourceCulture);
            }
        }
        
        public static string EscapePercentSuffixPropertyCaption {
            get {
                return ResourceManager.GetString("EscapePercentSuffixPropertyCaption", resourceCulture);
            }
        }
        
        public static string EscapeUnderscorePrefixPropertyCaption {
            get {
                return ResourceManager.GetString("EscapeUnderscorePrefixPropertyCaption", resourceCulture);
            }
        }
        
        public static string EscapeUnderscoreSuffixPropertyCaption {
            get {
                return ResourceManager.GetString("EscapeUnderscoreSuffixPropertyCaption", resourceCulture);
            }
        }
        
        public static string EstoniaCaption {
            get {
                return ResourceManager.GetString("EstoniaCaption", resourceCulture);
            }
        }
        
        public static string EthiopiaCaption {
            get {
                return ResourceManager.GetString("EthiopiaCaption", resourceCulture);
            }
        }
        
        public static string EULACaption {
            get {
                return ResourceManager.GetString("EULACaption", resourceCulture);
            }
        }
        
        public static string EvaluateCaption {
            get {
                return ResourceManager.GetString("EvaluateCaption", resourceCulture);
            }
        }
        
        public static string EvaluateDescription {
            get {
                return ResourceManager.GetString("EvaluateDescription", resourceCulture);
            }
        }
        
        public static string EveryCaption {
            get {
                return ResourceManager.GetString("EveryCaption", resourceCulture);
            }
        }
        
        public static string EveryDayCaption {
            get {
                return ResourceManager.GetString("EveryDayCaption", resourceCulture);
            }
        }
        
        public static string ExcelCaption {
            get {
                return ResourceManager.GetString("ExcelCaption", resourceCulture);
            }
        }
        
        public static string ExcelEvaluationFailedMessage {
            get {
                return ResourceManager.GetString("ExcelEvaluationFailedMessage", resourceCulture);
            }
        }
        
        public static string ExcelFunctionInvalidForJetFunctionPrecedenceMessage {
            get {
                return ResourceManager.GetString("ExcelFunctionInvalidForJetFunctionPrecedenceMessage", resourceCulture);
            }
        }
        
        public static string ExcelHasBeenDisconnectedMessage2 {
            get {
                return ResourceManager.GetString("ExcelHasBeenDisconnectedMessage2", resourceCulture);
            }
        }
        
        public static string ExcelNamedRangesWillBeCreatedOnSaveMessage {
            get {
                return ResourceManager.GetString("ExcelNamedRangesWillBeCreatedOnSaveMessage", resourceCulture);
            }
        }
        
        public static string ExcelSettingsPageHeader {
            get {
                return ResourceManager.GetString("ExcelSettingsPageHeader", resourceCulture);
            }
        }
        
        public static string ExcelTerminationFailedMessage {
            get {
                return ResourceManager.GetString("ExcelTerminationFailedMessage", resourceCulture);
            }
        }
        
        public static string ExcelTransitionNavKeysDisabledMessage {
            get {
                return ResourceManager.GetString("ExcelTransitionNavKeysDisabledMessage", resourceCulture);
            }
        }
        
        public static string ExcelTrustCenterDescription {
            get {
                return ResourceManager.GetString("ExcelTrustCenterDescription", resourceCulture);
            }
        }
        
        public static string ExceptionSerializationExceptionMessage {
            get {
                return ResourceManager.GetString("ExceptionSerializationExceptionMessage", resourceCulture);
            }
        }
        
        public static string ExchangeRateCaption {
            get {
                return ResourceManager.GetString("ExchangeRateCaption", resourceCulture);
            }
        }
        
        public static string ExcludeCloseArgumentDescription {
            get {
                return ResourceManager.GetString("ExcludeCloseArgumentDescription", resourceCulture);
            }
        }
        
        public static string ExcludeCloseCaption {
            get {
                return ResourceManager.GetString("ExcludeCloseCaption", resourceCulture);
            }
        }
        
        public static string ExecuteTaskAsBatchFromReportCaption {
            get {
                return ResourceManager.GetString("ExecuteTaskAsBatchFromReportCaption", resourceCulture);
            }
        }
        
        public static string ExistingWorksheetCaption {
            get {
                return ResourceManager.GetString("ExistingWorksheetCaption", resourceCulture);
            }
        }
        
        public static string ExitAndCancelRunningReportsCaption {
            get {
                return ResourceManager.GetString("ExitAndCancelRunningReportsCaption", resourceCulture);
            }
        }
        
        public static string ExitAndContinueRunningReportsCaption {
            get {
                return ResourceManager.GetString("ExitAndContinueRunningReportsCaption", resourceCulture);
            }
        }
        
        public static string ExitCaption {
            get {
                return ResourceManager.GetString("ExitCaption", resourceCulture);
            }
        }
        
        public static string ExitMenuCaption {
            get {
                return ResourceManager.GetString("ExitMenuCaption", resourceCulture);
            }
        }
        
        public static string ExpandedMenuCaption {
            get {
                return ResourceManager.GetString("ExpandedMenuCaption", resourceCulture);
            }
        }
        
        public static string ExpandingColumnsMessage {
            get {
                return ResourceManager.GetString("ExpandingColumnsMessage", resourceCulture);
            }
        }
        
        public static string ExpandingRowsMessage {
            get {
                return ResourceManager.GetString("ExpandingRowsMessage", resourceCulture);
            }
        }
        
        public static string ExpandingSheetsMessage {
            get {
                return ResourceManager.GetString("ExpandingSheetsMessage", resourceCulture);
            }
        }
        
        public static string ExpandingTablesMessage {
            get {
                return ResourceManager.GetString("ExpandingTablesMessage", resourceCulture);
            }
        }
        
        public static string ExpiredCaption {
            get {
                return ResourceManager.GetString("ExpiredCaption", resourceCulture);
            }
        }
        
        public static string ExpiredJetFinancialsFeatureMessage {
            get {
                return ResourceManager.GetString("ExpiredJetFinancialsFeatureMessage", resourceCulture);
            }
        }
        
        public static string ExpiredJetLicenseMessage {
            get {
                return ResourceManager.GetString("ExpiredJetLicenseMessage", resourceCulture);
            }
        }
        
        public static string ExpiredJetLicenseNotImportedMessage {
            get {
                return ResourceManager.GetString("ExpiredJetLicenseNotImportedMessage", resourceCulture);
            }
        }
        
        public static string ExpiredSubscriptionSupertipV2 {
            get {
                return ResourceManager.GetString("ExpiredSubscriptionSupertipV2", resourceCulture);
            }
        }
        
        public static string ExpiredUnlicensedMessage {
            get {
                return ResourceManager.GetString("ExpiredUnlicensedMessage", resourceCulture);
            }
        }
        
        public static string ExpiringCaption {
            get {
                return ResourceManager.GetString("ExpiringCaption", resourceCulture);
            }
        }
        
        public static string ExpiringJetLicenseMessage {
            get {
                return ResourceManager.GetString("ExpiringJetLicenseMessage", resourceCulture);
            }
        }
        
        public static string ExpiringSubscriptionSupertipV2 {
            get {
                return ResourceManager.GetString("ExpiringSubscriptionSupertipV2", resourceCulture);
            }
        }
        
        public static string ExpiringTodayCaption {
            get {
                return ResourceManager.GetString("ExpiringTodayCaption", resourceCulture);
            }
        }
        
        public static string ExploreCaption {
            get {
                return ResourceManager.GetString("ExploreCaption", resourceCulture);
            }
        }
        
        public static string ExportAllTabsCaption {
            get {
                return ResourceManager.GetString("ExportAllTabsCaption", resourceCulture);
            }
        }
        
        public static string ExportButtonCaption {
            get {
                return ResourceManager.GetString("ExportButtonCaption", resourceCulture);
            }
        }
        
        public static string ExportCaption {
            get {
                return ResourceManager.GetString("ExportCaption", resourceCulture);
            }
        }
        
        public static string ExportCaptionsCaption {
            get {
                return ResourceManager.GetString("ExportCaptionsCaption", resourceCulture);
            }
        }
        
        public static string ExportCompleteMessage {
            get {
                return ResourceManager.GetString("ExportCompleteMessage", resourceCulture);
            }
        }
        
        public static string ExportCurrentTabCaption {
            get {
                return ResourceManager.GetString("ExportCurrentTabCaption", resourceCulture);
            }
        }
        
        public static string ExportDataSourcesCaption {
            get {
                return ResourceManager.GetString("ExportDataSourcesCaption", resourceCulture);
            }
        }
        
        public static string ExportFavoritesCaption {
            get {
                return ResourceManager.GetString("ExportFavoritesCaption", resourceCulture);
            }
        }
        
        public static string ExportFavoriteTablesCaption {
            get {
                return ResourceManager.GetString("ExportFavoriteTablesCaption", resourceCulture);
            }
        }
        
        public static string ExportingStatusMessage {
            get {
                return ResourceManager.GetString("ExportingStatusMessage", resourceCulture);
            }
        }
        
        public static string ExportToExcelCaption {
            get {
                return ResourceManager.GetString("ExportToExcelCaption", resourceCulture);
            }
        }
        
        public static string ExportToExcelFailedMessage {
            get {
                return ResourceManager.GetString("ExportToExcelFailedMessage", resourceCulture);
            }
        }
        
        public static string ExportToExcelNotAvailableInJetExpressV2 {
            get {
                return ResourceManager.GetString("ExportToExcelNotAvailableInJetExpressV2", resourceCulture);
            }
        }
        
        public static string ExportToWordCannotGenerateNoTemplateExistsMessage {
            get {
                return ResourceManager.GetString("ExportToWordCannotGenerateNoTemplateExistsMessage", resourceCulture);
            }
        }
        
        public static string ExportToWordCaption {
            get {
                return ResourceManager.GetString("ExportToWordCaption", resourceCulture);
            }
        }
        
        public static string ExportToWordConfigurationChartsSubHeader {
            get {
                return ResourceManager.GetString("ExportToWordConfigurationChartsSubHeader", resourceCulture);
            }
        }
        
        public static string ExportToWordConfigurationOutputSubHeader {
            get {
                return ResourceManager.GetString("ExportToWordConfigurationOutputSubHeader", resourceCulture);
            }
        }
        
        public static string ExportToWordNoTemplateExistsConfirmSaveMessage {
            get {
                return ResourceManager.GetString("ExportToWordNoTemplateExistsConfirmSaveMessage", resourceCulture);
            }
        }
        
        public static string ExpressionArgumentDescription {
            get {
                return ResourceManager.GetString("ExpressionArgumentDescription", resourceCulture);
            }
        }
        
        public static string ExpressionCaption {
            get {
                return ResourceManager.GetString("ExpressionCaption", resourceCulture);
            }
        }
        
        public static string ExpressRegistrationCaption {
            get {
                return ResourceManager.GetString("ExpressRegistrationCaption", resourceCulture);
            }
        }
        
        public static string ExpressRegistrationSuccessMessageV2 {
            get {
                return ResourceManager.GetString("ExpressRegistrationSuccessMessageV2", resourceCulture);
            }
        }
        
        public static string ExpressRegistrationSupertipV2 {
            get {
                return ResourceManager.GetString("ExpressRegistrationSupertipV2", resourceCulture);
            }
        }
        
        public static string ExternalReportRunProcessCrashedMessage {
            get {
                return ResourceManager.GetString("ExternalReportRunProcessCrashedMessage", resourceCulture);
            }
        }
        
        public static string FailedToOpenReportMessage {
            get {
                return ResourceManager.GetString("FailedToOpenReportMessage", resourceCulture);
            }
        }
        
        public static string FalklandIslandsCaption {
            get {
                return ResourceManager.GetString("FalklandIslandsCaption", resourceCulture);
            }
        }
        
        public static string FalseCaption {
            get {
                return ResourceManager.GetString("FalseCaption", resourceCulture);
            }
        }
        
        public static string FaroeIslandsCaption {
            get {
                return ResourceManager.GetString("FaroeIslandsCaption", resourceCulture);
            }
        }
        
        public static string FastFinancialsAccountNumberTooltip {
            get {
                return ResourceManager.GetString("FastFinancialsAccountNumberTooltip", resourceCulture);
            }
        }
        
        public static string FastFinancialsCaption {
            get {
                return ResourceManager.GetString("FastFinancialsCaption", resourceCulture);
            }
        }
        
        public static string FastFinancialsSupertip {
            get {
                return ResourceManager.GetString("FastFinancialsSupertip", resourceCulture);
            }
        }
        
        public static string FastFinancialsTip {
            get {
                return ResourceManager.GetString("FastFinancialsTip", resourceCulture);
            }
        }
        
        public static string FastFinancialsVarianceTooltip {
            get {
                return ResourceManager.GetString("FastFinancialsVarianceTooltip", resourceCulture);
            }
        }
        
        public static string FavoritesCaption {
            get {
                return ResourceManager.GetString("FavoritesCaption", resourceCulture);
            }
        }
        
        public static string FavoriteTablesSuccessfullyExportedMessage {
            get {
                return ResourceManager.GetString("FavoriteTablesSuccessfullyExportedMessage", resourceCulture);
            }
        }
        
        public static string FavoriteTablesSuccessfullyImportedMessage {
            get {
                return ResourceManager.GetString("FavoriteTablesSuccessfullyImportedMessage", resourceCulture);
            }
        }
        
        public static string FieldArrayNotAllowedMessage {
            get {
                return ResourceManager.GetString("FieldArrayNotAllowedMessage", resourceCulture);
            }
        }
        
        public static string FieldCaption {
            get {
                return ResourceManager.GetString("FieldCaption", resourceCulture);
            }
        }
        
        public static string FieldCaptionColumnCaption {
            get {
                return ResourceManager.GetString("FieldCaptionColumnCaption", resourceCulture);
            }
        }
        
        public static string FieldCaptionsSaveErrorMessage {
            get {
                return ResourceManager.GetString("FieldCaptionsSaveErrorMessage", resourceCulture);
            }
        }
        
        public static string FieldCaptionsTableCreationFailedMessage {
            get {
                return ResourceManager.GetString("FieldCaptionsTableCreationFailedMessage", resourceCulture);
            }
        }
        
        public static string FieldDetailsCaption {
            get {
                return ResourceManager.GetString("FieldDetailsCaption", resourceCulture);
            }
        }
        
        public static string FieldDetailsNotFoundFaultMessage {
            get {
                return ResourceManager.GetString("FieldDetailsNotFoundFaultMessage", resourceCulture);
            }
        }
        
        public static string FieldNameColumnCaption {
            get {
                return ResourceManager.GetString("FieldNameColumnCaption", resourceCulture);
            }
        }
        
        public static string FieldNotInFieldCacheMessage {
            get {
                return ResourceManager.GetString("FieldNotInFieldCacheMessage", resourceCulture);
            }
        }
        
        public static string FieldOrderMessage {
            get {
                return ResourceManager.GetString("FieldOrderMessage", resourceCulture);
            }
        }
        
        public static string FieldsCaption {
            get {
                return ResourceManager.GetString("FieldsCaption", resourceCulture);
            }
        }
        
        public static string FieldSelectedDragToSheetCaption {
            get {
                return ResourceManager.GetString("FieldSelectedDragToSheetCaption", resourceCulture);
            }
        }
        
        public static string FieldsHeaderCaption {
            get {
                return ResourceManager.GetString("FieldsHeaderCaption", resourceCulture);
            }
        }
        
        public static string FieldsPageCaption {
            get {
                return ResourceManager.GetString("FieldsPageCaption", resourceCulture);
            }
        }
        
        public static string FieldsPageMessage {
            get {
                return ResourceManager.GetString("FieldsPageMessage", resourceCulture);
            }
        }
        
        public static string FijiCaption {
            get {
                return ResourceManager.GetString("FijiCaption", resourceCulture);
            }
        }
        
        public static string FileCaption {
            get {
                return ResourceManager.GetString("FileCaption", resourceCulture);
            }
        }
        
        public static string FileCouldNotBeOpenedMessage {
            get {
                return ResourceManager.GetString("FileCouldNotBeOpenedMessage", resourceCulture);
            }
        }
        
        public static string FileFormatUnsupportedForPublishingToPrinoRioMessage {
            get {
                return ResourceManager.GetString("FileFormatUnsupportedForPublishingToPrinoRioMessage", resourceCulture);
            }
        }
        
        public static string FileFormatUnsupportedForPublishingToReportsCenterMessage {
            get {
                return ResourceManager.GetString("FileFormatUnsupportedForPublishingToReportsCenterMessage", resourceCulture);
            }
        }
        
        public static string FileIsReadyOnlyMessage {
            get {
                return ResourceManager.GetString("FileIsReadyOnlyMessage", resourceCulture);
            }
        }
        
        public static string FileMenuCaption {
            get {
                return ResourceManager.GetString("FileMenuCaption", resourceCulture);
            }
        }
        
        public static string FileNameExistsInLocationMessage {
            get {
                return ResourceManager.GetString("FileNameExistsInLocationMessage", resourceCulture);
            }
        }
        
        public static string FileNotCreatedMessage {
            get {
                return ResourceManager.GetString("FileNotCreatedMessage", resourceCulture);
            }
        }
        
        public static string FileNotFoundMessage {
            get {
                return ResourceManager.GetString("FileNotFoundMessage", resourceCulture);
            }
        }
        
        public static string FileUploadInvalidFileExtensionMessage {
            get {
                return ResourceManager.GetString("FileUploadInvalidFileExtensionMessage", resourceCulture);
            }
        }
        
        public static string FilterArgumentDescription {
            get {
                return ResourceManager.GetString("FilterArgumentDescription", resourceCulture);
            }
        }
        
        public static string FilterCaption {
            get {
                return ResourceManager.GetString("FilterCaption", resourceCulture);
            }
        }
        
        public static string FilteredRecordCountCaption {
            get {
                return ResourceManager.GetString("FilteredRecordCountCaption", resourceCulture);
            }
        }
        
        public static string FilterExpectedMessage {
            get {
                return ResourceManager.GetString("FilterExpectedMessage", resourceCulture);
            }
        }
        
        public static string FilterFieldArgumentDescription {
            get {
                return ResourceManager.GetString("FilterFieldArgumentDescription", resourceCulture);
            }
        }
        
        public static string FilterFieldCaption {
            get {
                return ResourceManager.GetString("FilterFieldCaption", resourceCulture);
            }
        }
        
        public static string FilterFieldNumberCaption {
            get {
                return ResourceManager.GetString("FilterFieldNumberCaption", resourceCulture);
            }
        }
        
        public static string FilterListMessage {
            get {
                return ResourceManager.GetString("FilterListMessage", resourceCulture);
            }
        }
        
        public static string FilterLiteralExpectedMessage {
            get {
                return ResourceManager.GetString("FilterLiteralExpectedMessage", resourceCulture);
            }
        }
        
        public static string FilterLookupCaption {
            get {
                return ResourceManager.GetString("FilterLookupCaption", resourceCulture);
            }
        }
        
        public static string FilterOperatorsCaption {
            get {
                return ResourceManager.GetString("FilterOperatorsCaption", resourceCulture);
            }
        }
        
        public static string FilterPageCaption {
            get {
                return ResourceManager.GetString("FilterPageCaption", resourceCulture);
            }
        }
        
        public static string FilterPageMessage {
            get {
                return ResourceManager.GetString("FilterPageMessage", resourceCulture);
            }
        }
        
        public static string FiltersCaption {
            get {
                return ResourceManager.GetString("FiltersCaption", resourceCulture);
            }
        }
        
        public static string FiltersEqualsDescription {
            get {
                return ResourceManager.GetString("FiltersEqualsDescription", resourceCulture);
            }
        }
        
        public static string FilterTooLongMessage {
            get {
                return ResourceManager.GetString("FilterTooLongMessage", resourceCulture);
            }
        }
        
        public static string FilterValueNumberCaption {
            get {
                return ResourceManager.GetString("FilterValueNumberCaption", resourceCulture);
            }
        }
        
        public static string FindingColumnReplicatorsMessage {
            get {
                return ResourceManager.GetString("FindingColumnReplicatorsMessage", resourceCulture);
            }
        }
        
        public static string FindingRowReplicatorsMessage {
            get {
                return ResourceManager.GetString("FindingRowReplicatorsMessage", resourceCulture);
            }
        }
        
        public static string FindingTableFunctionsMessage {
            get {
                return ResourceManager.GetString("FindingTableFunctionsMessage", resourceCulture);
            }
        }
        
        public static string FinishCaption {
            get {
                return ResourceManager.GetString("FinishCaption", resourceCulture);
            }
        }
        
        public static string FinlandCaption {
            get {
                return ResourceManager.GetString("FinlandCaption", resourceCulture);
            }
        }
        
        public static string FirstCaption {
            get {
                return ResourceManager.GetString("FirstCaption", resourceCulture);
            }
        }
        
        public static string FirstSheetCaption {
            get {
                return ResourceManager.GetString("FirstSheetCaption", resourceCulture);
            }
        }
        
        public static string FirstWeekCaption {
            get {
                return ResourceManager.GetString("FirstWeekCaption", resourceCulture);
            }
        }
        
        public static string FlowFieldArgumentDescription {
            get {
                return ResourceManager.GetString("FlowFieldArgumentDescription", resourceCulture);
            }
        }
        
        public static string FlowFieldCaption {
            get {
                return ResourceManager.GetString("FlowFieldCaption", resourceCulture);
            }
        }
        
        public static string FlowFieldMissingFieldMessage {
            get {
                return ResourceManager.GetString("FlowFieldMissingFieldMessage", resourceCulture);
            }
        }
        
        public static string FlowFieldRequiredMessage {
            get {
                return ResourceManager.GetString("FlowFieldRequiredMessage", resourceCulture);
            }
        }
        
        public static string FlowFieldsNotSupportedMessage {
            get {
                return ResourceManager.GetString("FlowFieldsNotSupportedMessage", resourceCulture);
            }
        }
        
        public static string FlowFilterArgumentDescription {
            get {
                return ResourceManager.GetString("FlowFilterArgumentDescription", resourceCulture);
            }
        }
        
        public static string FlowFilterCaption {
            get {
                return ResourceManager.GetString("FlowFilterCaption", resourceCulture);
            }
        }
        
        public static string FlowFilterFieldArgumentDescription {
            get {
                return ResourceManager.GetString("FlowFilterFieldArgumentDescription", resourceCulture);
            }
        }
        
        public static string FlowFilterFieldCaption {
            get {
                return ResourceManager.GetString("FlowFilterFieldCaption", resourceCulture);
            }
        }
        
        public static string FlowFilterFieldRequiredMessage {
            get {
                return ResourceManager.GetString("FlowFilterFieldRequiredMessage", resourceCulture);
            }
        }
        
        public static string FolderCannotBeDeletedFaultMessage {
            get {
                return ResourceManager.GetString("FolderCannotBeDeletedFaultMessage", resourceCulture);
            }
        }
        
        public static string FolderCaption {
            get {
                return ResourceManager.GetString("FolderCaption", resourceCulture);
            }
        }
        
        public static string FolderIsEmptyMessage {
            get {
                return ResourceManager.GetString("FolderIsEmptyMessage", resourceCulture);
            }
        }
        
        public static string FolderNameAlreadyExistsMessage {
            get {
                return ResourceManager.GetString("FolderNameAlreadyExistsMessage", resourceCulture);
            }
        }
        
        public static string FolderNotFoundFaultMessage {
            get {
                return ResourceManager.GetString("FolderNotFoundFaultMessage", resourceCulture);
            }
        }
        
        public static string FolderOfReportsCaption {
            get {
                return ResourceManager.GetString("FolderOfReportsCaption", resourceCulture);
            }
        }
        
        public static string FoldersPermissionCaption {
            get {
                return ResourceManager.GetString("FoldersPermissionCaption", resourceCulture);
            }
        }
        
        public static string FoldersSearchMessage {
            get {
                return ResourceManager.GetString("FoldersSearchMessage", resourceCulture);
            }
        }
        
        public static string FollowingErrorReportedMessage {
            get {
                return ResourceManager.GetString("FollowingErrorReportedMessage", resourceCulture);
            }
        }
        
        public static string ForceStartMenuCaption {
            get {
                return ResourceManager.GetString("ForceStartMenuCaption", resourceCulture);
            }
        }
        
        public static string FormatArgumentDescription {
            get {
                return ResourceManager.GetString("FormatArgumentDescription", resourceCulture);
            }
        }
        
        public static string FormatCaption {
            get {
                return ResourceManager.GetString("FormatCaption", resourceCulture);
            }
        }
        
        public static string FormatPageCaption {
            get {
                return ResourceManager.GetString("FormatPageCaption", resourceCulture);
            }
        }
        
        public static string FormatPageMessage {
            get {
                return ResourceManager.GetString("FormatPageMessage", resourceCulture);
            }
        }
        
        public static string FormInputDoesNotSupportTheFollowingCharactersMessage {
            get {
                return ResourceManager.GetString("FormInputDoesNotSupportTheFollowingCharactersMessage", resourceCulture);
            }
        }
        
        public static string FormInputValidationWarningMessage {
            get {
                return ResourceManager.GetString("FormInputValidationWarningMessage", resourceCulture);
            }
        }
        
        public static string FormulaCannotBeQuotedMessage {
            get {
                return ResourceManager.GetString("FormulaCannotBeQuotedMessage", resourceCulture);
            }
        }
        
        public static string FormulaCaption {
            get {
                return ResourceManager.GetString("FormulaCaption", resourceCulture);
            }
        }
        
        public static string FormulaDropFailedMessage {
            get {
                return ResourceManager.GetString("FormulaDropFailedMessage", resourceCulture);
            }
        }
        
        public static string FormulaFieldCannotBeOpenedInExpressMessageV2 {
            get {
                return ResourceManager.GetString("FormulaFieldCannotBeOpenedInExpressMessageV2", resourceCulture);
            }
        }
        
        public static string FormulaFieldMissingFormulaMessage {
            get {
                return ResourceManager.GetString("FormulaFieldMissingFormulaMessage", resourceCulture);
            }
        }
        
        public static string FormulaFieldsNotSupportedMessage {
            get {
                return ResourceManager.GetString("FormulaFieldsNotSupportedMessage", resourceCulture);
            }
        }
        
        public static string FormulaMenuCaption {
            get {
                return ResourceManager.GetString("FormulaMenuCaption", resourceCulture);
            }
        }
        
        public static string FormulaSyntaxErrorMessage {
            get {
                return ResourceManager.GetString("FormulaSyntaxErrorMessage", resourceCulture);
            }
        }
        
        public static string FormValidationFailureMessage {
            get {
                return ResourceManager.GetString("FormValidationFailureMessage", resourceCulture);
            }
        }
        
        public static string FourthCaption {
            get {
                return ResourceManager.GetString("FourthCaption", resourceCulture);
            }
        }
        
        public static string FourthWeekCaption {
            get {
                return ResourceManager.GetString("FourthWeekCaption", resourceCulture);
            }
        }
        
        public static string FranceCaption {
            get {
                return ResourceManager.GetString("FranceCaption", resourceCulture);
            }
        }
        
        public static string FrenchGuianaCaption {
            get {
                return ResourceManager.GetString("FrenchGuianaCaption", resourceCulture);
            }
        }
        
        public static string FrenchPolynesiaCaption {
            get {
                return ResourceManager.GetString("FrenchPolynesiaCaption", resourceCulture);
            }
        }
        
        public static string FrenchSouthernTerritoriesCaption {
            get {
                return ResourceManager.GetString("FrenchSouthernTerritoriesCaption", resourceCulture);
            }
        }
        
        public static string FridayCaption {
            get {
                return ResourceManager.GetString("FridayCaption", resourceCulture);
            }
        }
        
        public static string FriendlyNameCaption {
            get {
                return ResourceManager.GetString("FriendlyNameCaption", resourceCulture);
            }
        }
        
        public static string FriendlyNameDisplayFormatPropertyCaption {
            get {
                return ResourceManager.GetString("FriendlyNameDisplayFormatPropertyCaption", resourceCulture);
            }
        }
        
        public static string FriendlyNameEditorCaption {
            get {
                return ResourceManager.GetString("FriendlyNameEditorCaption", resourceCulture);
            }
        }
        
        public static string FriendlyNameGroupLoadingFailedMessage {
            get {
                return ResourceManager.GetString("FriendlyNameGroupLoadingFailedMessage", resourceCulture);
            }
        }
        
        public static string FriendlyNamesAdoPropertyCaption {
            get {
                return ResourceManager.GetString("FriendlyNamesAdoPropertyCaption", resourceCulture);
            }
        }
        
        public static string FriendlyNamesGpPropertyCaption {
            get {
                return ResourceManager.GetString("FriendlyNamesGpPropertyCaption", resourceCulture);
            }
        }
        
        public static string FriendlyNamesGroupAdoPropertyCaption {
            get {
                return ResourceManager.GetString("FriendlyNamesGroupAdoPropertyCaption", resourceCulture);
            }
        }
        
        public static string FriendlyNamesGroupGpPropertyCaption {
            get {
                return ResourceManager.GetString("FriendlyNamesGroupGpPropertyCaption", resourceCulture);
            }
        }
        
        public static string FriendlyNamesNotInstalledMessage {
            get {
                return ResourceManager.GetString("FriendlyNamesNotInstalledMessage", resourceCulture);
            }
        }
        
        public static string FromAddressFormatErrorMessage {
            get {
                return ResourceManager.GetString("FromAddressFormatErrorMessage", resourceCulture);
            }
        }
        
        public static string FromAddressNotProvidedErrorMessage {
            get {
                return ResourceManager.GetString("FromAddressNotProvidedErrorMessage", resourceCulture);
            }
        }
        
        public static string FromCaption {
            get {
                return ResourceManager.GetString("FromCaption", resourceCulture);
            }
        }
        
        public static string FromEmailAddressCaption {
            get {
                return ResourceManager.GetString("FromEmailAddressCaption", resourceCulture);
            }
        }
        
        public static string FunctionCaption {
            get {
                return ResourceManager.GetString("FunctionCaption", resourceCulture);
            }
        }
        
        public static string FunctionDoesNotExistMessage {
            get {
                return ResourceManager.GetString("FunctionDoesNotExistMessage", resourceCulture);
            }
        }
        
        public static string FunctionInformationCaption {
            get {
                return ResourceManager.GetString("FunctionInformationCaption", resourceCulture);
            }
        }
        
        public static string FunctionsCaption {
            get {
                return ResourceManager.GetString("FunctionsCaption", resourceCulture);
            }
        }
        
        public static string FunctionToolsCaption {
            get {
                return ResourceManager.GetString("FunctionToolsCaption", resourceCulture);
            }
        }
        
        public static string FunctionWizardCaption {
            get {
                return ResourceManager.GetString("FunctionWizardCaption", resourceCulture);
            }
        }
        
        public static string FxArgumentCaption {
            get {
                return ResourceManager.GetString("FxArgumentCaption", resourceCulture);
            }
        }
        
        public static string FxFilterArgumentDescription {
            get {
                return ResourceManager.GetString("FxFilterArgumentDescription", resourceCulture);
            }
        }
    }
}
