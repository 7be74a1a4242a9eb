namespace GartaDex.Resources {
    public partial class StringResources {
        
        public static string BeninCaption {
            get {
				return ResourceManager.GetString("BeninCaption", resourceCulture);
            }
        }

		public static string BermudaCaption {
			get {
				return ResourceManager.GetString("BermudaCaption", resourceCulture);
			}
		}

		public static string BetweenCaption {
			get {
				return ResourceManager.GetString("BetweenCaption", resourceCulture);
			}
		}

		public static string BhutanCaption {
			get {
				return ResourceManager.GetString("BhutanCaption", resourceCulture);
			}
		}

		public static string BinaryFieldArgumentDescription {
			get {
				return ResourceManager.GetString("BinaryFieldArgumentDescription", resourceCulture);
			}
		}

		public static string BinaryFieldCaption {
			get {
				return ResourceManager.GetString("BinaryFieldCaption", resourceCulture);
			}
		}

		public static string BinaryFieldNotAllowedMessage {
			get {
				return ResourceManager.GetString("BinaryFieldNotAllowedMessage", resourceCulture);
			}
		}

		public static string BinaryFieldNotSupportedWithCalcFiltersMessage {
			get {
				return ResourceManager.GetString("BinaryFieldNotSupportedWithCalcFiltersMessage", resourceCulture);
			}
		}

		public static string BinaryFieldRequiredMessage {
			get {
				return ResourceManager.GetString("BinaryFieldRequiredMessage", resourceCulture);
			}
		}

		public static string BinaryFileFilterCaption {
			get {
				return ResourceManager.GetString("BinaryFileFilterCaption", resourceCulture);
			}
		}

		public static string BinaryToTextConversionFailedMessage {
			get {
				return ResourceManager.GetString("BinaryToTextConversionFailedMessage", resourceCulture);
			}
		}

		public static string BlankFiltersMatchNullValuesPropertyCaption {
			get {
				return ResourceManager.GetString("BlankFiltersMatchNullValuesPropertyCaption", resourceCulture);
			}
		}

		public static string BlankFolderNameMessage {
			get {
				return ResourceManager.GetString("BlankFolderNameMessage", resourceCulture);
			}
		}

		public static string BlankOutputPathMessage {
			get {
				return ResourceManager.GetString("BlankOutputPathMessage", resourceCulture);
			}
		}

		public static string BlankReportNameErrorMessage {
			get {
				return ResourceManager.GetString("BlankReportNameErrorMessage", resourceCulture);
			}
		}

		public static string BlankSnippetNameMessage {
			get {
				return ResourceManager.GetString("BlankSnippetNameMessage", resourceCulture);
			}
		}

		public static string BlankTaskNameMessage {
			get {
				return ResourceManager.GetString("BlankTaskNameMessage", resourceCulture);
			}
		}

		public static string BlankValueCaption {
			get {
				return ResourceManager.GetString("BlankValueCaption", resourceCulture);
			}
		}

		public static string BlankValueHeaderCaption {
			get {
				return ResourceManager.GetString("BlankValueHeaderCaption", resourceCulture);
			}
		}

		public static string BodyCaption {
			get {
				return ResourceManager.GetString("BodyCaption", resourceCulture);
			}
		}

		public static string BodyRangeDeletedMessage {
			get {
				return ResourceManager.GetString("BodyRangeDeletedMessage", resourceCulture);
			}
		}

		public static string BoliviaCaption {
			get {
				return ResourceManager.GetString("BoliviaCaption", resourceCulture);
			}
		}

		public static string BosniaAndHerzegovinaCaption {
			get {
				return ResourceManager.GetString("BosniaAndHerzegovinaCaption", resourceCulture);
			}
		}

		public static string BotswanaCaption {
			get {
				return ResourceManager.GetString("BotswanaCaption", resourceCulture);
			}
		}

		public static string BouvetIslandCaption {
			get {
				return ResourceManager.GetString("BouvetIslandCaption", resourceCulture);
			}
		}

		public static string BrazilCaption {
			get {
				return ResourceManager.GetString("BrazilCaption", resourceCulture);
			}
		}

		public static string BreadCrumbButtonTooltip {
			get {
				return ResourceManager.GetString("BreadCrumbButtonTooltip", resourceCulture);
			}
		}

		public static string BreadCrumbMenuItemTooltip {
			get {
				return ResourceManager.GetString("BreadCrumbMenuItemTooltip", resourceCulture);
			}
		}

		public static string BreakLinkFailedMessage {
			get {
				return ResourceManager.GetString("BreakLinkFailedMessage", resourceCulture);
			}
		}

		public static string BritishIndianOceanTerritoryCaption {
			get {
				return ResourceManager.GetString("BritishIndianOceanTerritoryCaption", resourceCulture);
			}
		}

		public static string BritishVirginIslandsCaption {
			get {
				return ResourceManager.GetString("BritishVirginIslandsCaption", resourceCulture);
			}
		}

		public static string BrowseCaption {
			get {
				return ResourceManager.GetString("BrowseCaption", resourceCulture);
			}
		}

		public static string BrowserCaption {
			get {
				return ResourceManager.GetString("BrowserCaption", resourceCulture);
			}
		}

		public static string BrowserDrillDownHotKeyCaption {
			get {
				return ResourceManager.GetString("BrowserDrillDownHotKeyCaption", resourceCulture);
			}
		}

		public static string BrowserMenuCaption {
			get {
				return ResourceManager.GetString("BrowserMenuCaption", resourceCulture);
			}
		}

		public static string BrowserSupertip {
			get {
				return ResourceManager.GetString("BrowserSupertip", resourceCulture);
			}
		}

		public static string BrowserTip {
			get {
				return ResourceManager.GetString("BrowserTip", resourceCulture);
			}
		}

		public static string BruneiCaption {
			get {
				return ResourceManager.GetString("BruneiCaption", resourceCulture);
			}
		}

		public static string BudgetAccountRequiredMessage {
			get {
				return ResourceManager.GetString("BudgetAccountRequiredMessage", resourceCulture);
			}
		}

		public static string BudgetAmountCaption {
			get {
				return ResourceManager.GetString("BudgetAmountCaption", resourceCulture);
			}
		}

		public static string BudgetArgumentDescription {
			get {
				return ResourceManager.GetString("BudgetArgumentDescription", resourceCulture);
			}
		}

		public static string BudgetArgumentEmptyMessage {
			get {
				return ResourceManager.GetString("BudgetArgumentEmptyMessage", resourceCulture);
			}
		}

		public static string BudgetAssignmentApprovalContributorEmailMessage {
			get {
				return ResourceManager.GetString("BudgetAssignmentApprovalContributorEmailMessage", resourceCulture);
			}
		}

		public static string BudgetAssignmentApprovalContributorSubjectMessage {
			get {
				return ResourceManager.GetString("BudgetAssignmentApprovalContributorSubjectMessage", resourceCulture);
			}
		}

		public static string BudgetAssignmentApprovalOwnerEmailMessageV1 {
			get {
				return ResourceManager.GetString("BudgetAssignmentApprovalOwnerEmailMessageV1", resourceCulture);
			}
		}

		public static string BudgetAssignmentApprovalOwnerSubjectMessageV1 {
			get {
				return ResourceManager.GetString("BudgetAssignmentApprovalOwnerSubjectMessageV1", resourceCulture);
			}
		}

		public static string BudgetAssignmentCommentAddedMessage {
			get {
				return ResourceManager.GetString("BudgetAssignmentCommentAddedMessage", resourceCulture);
			}
		}

		public static string BudgetAssignmentFileNotFoundFaultMessage {
			get {
				return ResourceManager.GetString("BudgetAssignmentFileNotFoundFaultMessage", resourceCulture);
			}
		}

		public static string BudgetAssignmentSendBackApprovalEmailMessageV1 {
			get {
				return ResourceManager.GetString("BudgetAssignmentSendBackApprovalEmailMessageV1", resourceCulture);
			}
		}

		public static string BudgetAssignmentSendBackApprovalSubjectMessage {
			get {
				return ResourceManager.GetString("BudgetAssignmentSendBackApprovalSubjectMessage", resourceCulture);
			}
		}

		public static string BudgetAssignmentSendBackEmailMessage {
			get {
				return ResourceManager.GetString("BudgetAssignmentSendBackEmailMessage", resourceCulture);
			}
		}

		public static string BudgetAssignmentSendBackSubjectMessage {
			get {
				return ResourceManager.GetString("BudgetAssignmentSendBackSubjectMessage", resourceCulture);
			}
		}

		public static string BudgetAssignmentSubmissionEmailMessage {
			get {
				return ResourceManager.GetString("BudgetAssignmentSubmissionEmailMessage", resourceCulture);
			}
		}

		public static string BudgetAssignmentSubmissionEmailSubjectV1 {
			get {
				return ResourceManager.GetString("BudgetAssignmentSubmissionEmailSubjectV1", resourceCulture);
			}
		}

		public static string BudgetCanOnlyContainOneFormTagMessage {
			get {
				return ResourceManager.GetString("BudgetCanOnlyContainOneFormTagMessage", resourceCulture);
			}
		}

		public static string BudgetCaption {
			get {
				return ResourceManager.GetString("BudgetCaption", resourceCulture);
			}
		}

		public static string BudgetDownloadWorkItemAgainMessage {
			get {
				return ResourceManager.GetString("BudgetDownloadWorkItemAgainMessage", resourceCulture);
			}
		}

		public static string BudgetEndDateCaption {
			get {
				return ResourceManager.GetString("BudgetEndDateCaption", resourceCulture);
			}
		}

		public static string BudgetEntriesCaption {
			get {
				return ResourceManager.GetString("BudgetEntriesCaption", resourceCulture);
			}
		}

		public static string BudgetExcelErrorsMessage {
			get {
				return ResourceManager.GetString("BudgetExcelErrorsMessage", resourceCulture);
			}
		}

		public static string BudgetFormAccountRequiredMessage {
			get {
				return ResourceManager.GetString("BudgetFormAccountRequiredMessage", resourceCulture);
			}
		}

		public static string BudgetFormInputMessageV1 {
			get {
				return ResourceManager.GetString("BudgetFormInputMessageV1", resourceCulture);
			}
		}

		public static string BudgetGLDescriptionV1 {
			get {
				return ResourceManager.GetString("BudgetGLDescriptionV1", resourceCulture);
			}
		}

		public static string BudgetGLWhatDescription {
			get {
				return ResourceManager.GetString("BudgetGLWhatDescription", resourceCulture);
			}
		}

		public static string BudgetIdCaption {
			get {
				return ResourceManager.GetString("BudgetIdCaption", resourceCulture);
			}
		}

		public static string BudgetingLicenseRequiredMessage {
			get {
				return ResourceManager.GetString("BudgetingLicenseRequiredMessage", resourceCulture);
			}
		}

		public static string BudgetingRequiresPrinoRioMessage {
			get {
				return ResourceManager.GetString("BudgetingRequiresPrinoRioMessage", resourceCulture);
			}
		}

		public static string BudgetItemNotFoundMessage {
			get {
				return ResourceManager.GetString("BudgetItemNotFoundMessage", resourceCulture);
			}
		}

		public static string BudgetLayoutModifiedMessage {
			get {
				return ResourceManager.GetString("BudgetLayoutModifiedMessage", resourceCulture);
			}
		}

		public static string BudgetMustContainFormTagMessage {
			get {
				return ResourceManager.GetString("BudgetMustContainFormTagMessage", resourceCulture);
			}
		}

		public static string BudgetNameAlreadyUsedMessageV1 {
			get {
				return ResourceManager.GetString("BudgetNameAlreadyUsedMessageV1", resourceCulture);
			}
		}

		public static string BudgetNameArgumentDescription {
			get {
				return ResourceManager.GetString("BudgetNameArgumentDescription", resourceCulture);
			}
		}

		public static string BudgetNameCaption {
			get {
				return ResourceManager.GetString("BudgetNameCaption", resourceCulture);
			}
		}

		public static string BudgetNameRequiredFaultMessage {
			get {
				return ResourceManager.GetString("BudgetNameRequiredFaultMessage", resourceCulture);
			}
		}

		public static string BudgetNotFoundFaultMessage {
			get {
				return ResourceManager.GetString("BudgetNotFoundFaultMessage", resourceCulture);
			}
		}

		public static string BudgetOnlyNumbersEnteredMessage {
			get {
				return ResourceManager.GetString("BudgetOnlyNumbersEnteredMessage", resourceCulture);
			}
		}

		public static string BudgetOwnerAddedEmailBodyMessage {
			get {
				return ResourceManager.GetString("BudgetOwnerAddedEmailBodyMessage", resourceCulture);
			}
		}

		public static string BudgetOwnerAddedEmailSubjectMessage {
			get {
				return ResourceManager.GetString("BudgetOwnerAddedEmailSubjectMessage", resourceCulture);
			}
		}

		public static string BudgetOwnerCaption {
			get {
				return ResourceManager.GetString("BudgetOwnerCaption", resourceCulture);
			}
		}

		public static string BudgetOwnerRemovedEmailBodyMessage {
			get {
				return ResourceManager.GetString("BudgetOwnerRemovedEmailBodyMessage", resourceCulture);
			}
		}

		public static string BudgetOwnerRemovedEmailSubjectMessage {
			get {
				return ResourceManager.GetString("BudgetOwnerRemovedEmailSubjectMessage", resourceCulture);
			}
		}

		public static string BudgetOwnershipRequiredFaultMessage {
			get {
				return ResourceManager.GetString("BudgetOwnershipRequiredFaultMessage", resourceCulture);
			}
		}

		public static string BudgetPeriodNotFoundFaultMessage {
			get {
				return ResourceManager.GetString("BudgetPeriodNotFoundFaultMessage", resourceCulture);
			}
		}

		public static string BudgetReminderAfterEmailMessage {
			get {
				return ResourceManager.GetString("BudgetReminderAfterEmailMessage", resourceCulture);
			}
		}

		public static string BudgetReminderAfterEmailSubject {
			get {
				return ResourceManager.GetString("BudgetReminderAfterEmailSubject", resourceCulture);
			}
		}

		public static string BudgetReminderBeforeEmailMessageV1 {
			get {
				return ResourceManager.GetString("BudgetReminderBeforeEmailMessageV1", resourceCulture);
			}
		}

		public static string BudgetReminderBeforeEmailSubject {
			get {
				return ResourceManager.GetString("BudgetReminderBeforeEmailSubject", resourceCulture);
			}
		}

		public static string BudgetSaveConfirmMessageV1 {
			get {
				return ResourceManager.GetString("BudgetSaveConfirmMessageV1", resourceCulture);
			}
		}

		public static string BudgetScheduledNotificationNotFoundFaultMessage {
			get {
				return ResourceManager.GetString("BudgetScheduledNotificationNotFoundFaultMessage", resourceCulture);
			}
		}

		public static string BudgetSelectAccountsToSaveMessage {
			get {
				return ResourceManager.GetString("BudgetSelectAccountsToSaveMessage", resourceCulture);
			}
		}

		public static string BudgetSelectValuesToSaveMessage {
			get {
				return ResourceManager.GetString("BudgetSelectValuesToSaveMessage", resourceCulture);
			}
		}

		public static string BudgetSendErrorMessage {
			get {
				return ResourceManager.GetString("BudgetSendErrorMessage", resourceCulture);
			}
		}

		public static string BudgetStartDateCaption {
			get {
				return ResourceManager.GetString("BudgetStartDateCaption", resourceCulture);
			}
		}

		public static string BudgetStructureNodeDepthLimitFaultMessage {
			get {
				return ResourceManager.GetString("BudgetStructureNodeDepthLimitFaultMessage", resourceCulture);
			}
		}

		public static string BudgetStructureNodeNameConflictFaultMessage {
			get {
				return ResourceManager.GetString("BudgetStructureNodeNameConflictFaultMessage", resourceCulture);
			}
		}

		public static string BudgetStructureNodeNotFoundFaultMessage {
			get {
				return ResourceManager.GetString("BudgetStructureNodeNotFoundFaultMessage", resourceCulture);
			}
		}

		public static string BudgetSubmitConfirmMessage {
			get {
				return ResourceManager.GetString("BudgetSubmitConfirmMessage", resourceCulture);
			}
		}

		public static string BudgetTemplateNameAlreadyExistsMessage {
			get {
				return ResourceManager.GetString("BudgetTemplateNameAlreadyExistsMessage", resourceCulture);
			}
		}

		public static string BudgetTooManyRowsMessage {
			get {
				return ResourceManager.GetString("BudgetTooManyRowsMessage", resourceCulture);
			}
		}

		public static string BudgetTotalCaption {
			get {
				return ResourceManager.GetString("BudgetTotalCaption", resourceCulture);
			}
		}

		public static string BudgetViewerCaption {
			get {
				return ResourceManager.GetString("BudgetViewerCaption", resourceCulture);
			}
		}

		public static string BudgetWorkItemAssignmentNotFoundFaultMessage {
			get {
				return ResourceManager.GetString("BudgetWorkItemAssignmentNotFoundFaultMessage", resourceCulture);
			}
		}

		public static string BudgetWorkItemNameAlreadyExistsMessage {
			get {
				return ResourceManager.GetString("BudgetWorkItemNameAlreadyExistsMessage", resourceCulture);
			}
		}

		public static string BudgetWorksheetProtectedMessage {
			get {
				return ResourceManager.GetString("BudgetWorksheetProtectedMessage", resourceCulture);
			}
		}

		public static string BulgariaCaption {
			get {
				return ResourceManager.GetString("BulgariaCaption", resourceCulture);
			}
		}

		public static string BurkinaFasoCaption {
			get {
				return ResourceManager.GetString("BurkinaFasoCaption", resourceCulture);
			}
		}

		public static string BurundiCaption {
			get {
				return ResourceManager.GetString("BurundiCaption", resourceCulture);
			}
		}

		public static string BusinessCentralConnectingToNavMessage2 {
			get {
				return ResourceManager.GetString("BusinessCentralConnectingToNavMessage2", resourceCulture);
			}
		}

		public static string BusinessCentralDataSourceIncompatibleMessage {
			get {
				return ResourceManager.GetString("BusinessCentralDataSourceIncompatibleMessage", resourceCulture);
			}
		}

		public static string BusinessCentralDataSourceNotAuthorizedFaultMessageV1 {
			get {
				return ResourceManager.GetString("BusinessCentralDataSourceNotAuthorizedFaultMessageV1", resourceCulture);
			}
		}

		public static string BusinessObjectFieldMappingInvalidMessage {
			get {
				return ResourceManager.GetString("BusinessObjectFieldMappingInvalidMessage", resourceCulture);
			}
		}

		public static string BusinessUnitArgumentDescription {
			get {
				return ResourceManager.GetString("BusinessUnitArgumentDescription", resourceCulture);
			}
		}

		public static string BusinessUnitCaption {
			get {
				return ResourceManager.GetString("BusinessUnitCaption", resourceCulture);
			}
		}

		public static string CacheFunctionResultsCaption {
			get {
				return ResourceManager.GetString("CacheFunctionResultsCaption", resourceCulture);
			}
		}

		public static string CacheTablesArgumentDescription {
			get {
				return ResourceManager.GetString("CacheTablesArgumentDescription", resourceCulture);
			}
		}

		public static string CacheTablesCaption {
			get {
				return ResourceManager.GetString("CacheTablesCaption", resourceCulture);
			}
		}

		public static string CacheTablesDescription {
			get {
				return ResourceManager.GetString("CacheTablesDescription", resourceCulture);
			}
		}

		public static string CalcFieldNotAllowedInLinkFieldMessage {
			get {
				return ResourceManager.GetString("CalcFieldNotAllowedInLinkFieldMessage", resourceCulture);
			}
		}

		public static string CalcFieldNotSupportedMessage {
			get {
				return ResourceManager.GetString("CalcFieldNotSupportedMessage", resourceCulture);
			}
		}

		public static string CalcFilterNotAllowedWithGridDrilldownMessage {
			get {
				return ResourceManager.GetString("CalcFilterNotAllowedWithGridDrilldownMessage", resourceCulture);
			}
		}

		public static string CalcFilterOnFlowFieldNotAllowedMessage {
			get {
				return ResourceManager.GetString("CalcFilterOnFlowFieldNotAllowedMessage", resourceCulture);
			}
		}

		public static string CalcFormulaCaption {
			get {
				return ResourceManager.GetString("CalcFormulaCaption", resourceCulture);
			}
		}

		public static string CalculatedMeasureNotSupportedFaultMessage {
			get {
				return ResourceManager.GetString("CalculatedMeasureNotSupportedFaultMessage", resourceCulture);
			}
		}

		public static string CalculatedMeasureWithMultiLevelFilterNotAllowedMessage {
			get {
				return ResourceManager.GetString("CalculatedMeasureWithMultiLevelFilterNotAllowedMessage", resourceCulture);
			}
		}

		public static string CalculatingMessage {
			get {
				return ResourceManager.GetString("CalculatingMessage", resourceCulture);
			}
		}

		public static string CalculationDeferredMessage {
			get {
				return ResourceManager.GetString("CalculationDeferredMessage", resourceCulture);
			}
		}

		public static string CambodiaCaption {
			get {
				return ResourceManager.GetString("CambodiaCaption", resourceCulture);
			}
		}

		public static string CameroonCaption {
			get {
				return ResourceManager.GetString("CameroonCaption", resourceCulture);
			}
		}

		public static string CanadaCaption {
			get {
				return ResourceManager.GetString("CanadaCaption", resourceCulture);
			}
		}

		public static string CancelAllMenuCaption {
			get {
				return ResourceManager.GetString("CancelAllMenuCaption", resourceCulture);
			}
		}

		public static string CancelCaption {
			get {
				return ResourceManager.GetString("CancelCaption", resourceCulture);
			}
		}

		public static string CancelConfirmationMessage {
			get {
				return ResourceManager.GetString("CancelConfirmationMessage", resourceCulture);
			}
		}

		public static string CancelingMessage {
			get {
				return ResourceManager.GetString("CancelingMessage", resourceCulture);
			}
		}

		public static string CancelledCaption {
			get {
				return ResourceManager.GetString("CancelledCaption", resourceCulture);
			}
		}

		public static string CancelLineosConfigurationConfirmationMessage {
			get {
				return ResourceManager.GetString("CancelLineosConfigurationConfirmationMessage", resourceCulture);
			}
		}

		public static string CancelManyScheduledTasksMessage {
			get {
				return ResourceManager.GetString("CancelManyScheduledTasksMessage", resourceCulture);
			}
		}

		public static string CancelScheduledTaskMessage {
			get {
				return ResourceManager.GetString("CancelScheduledTaskMessage", resourceCulture);
			}
		}

		public static string CancelWpfCaption {
			get {
				return ResourceManager.GetString("CancelWpfCaption", resourceCulture);
			}
		}

		public static string CannotConfigureForLineosMessage {
			get {
				return ResourceManager.GetString("CannotConfigureForLineosMessage", resourceCulture);
			}
		}

		public static string CannotDisplaySysInfoMessage {
			get {
				return ResourceManager.GetString("CannotDisplaySysInfoMessage", resourceCulture);
			}
		}

		public static string CannotImportDataSourceMessage {
			get {
				return ResourceManager.GetString("CannotImportDataSourceMessage", resourceCulture);
			}
		}

		public static string CannotImportDataSourcesMessage {
			get {
				return ResourceManager.GetString("CannotImportDataSourcesMessage", resourceCulture);
			}
		}

		public static string CannotLoadNamedRangeMessage {
			get {
				return ResourceManager.GetString("CannotLoadNamedRangeMessage", resourceCulture);
			}
		}

		public static string CannotRemoveLastDataSourceMessage {
			get {
				return ResourceManager.GetString("CannotRemoveLastDataSourceMessage", resourceCulture);
			}
		}

		public static string CannotSaveAsPdfErrorMessage {
			get {
				return ResourceManager.GetString("CannotSaveAsPdfErrorMessage", resourceCulture);
			}
		}

		public static string CannotSaveTaskMessage {
			get {
				return ResourceManager.GetString("CannotSaveTaskMessage", resourceCulture);
			}
		}

		public static string CantLoadFieldsForTableCaption {
			get {
				return ResourceManager.GetString("CantLoadFieldsForTableCaption", resourceCulture);
			}
		}

		public static string CantLoadItemDetailsCaption {
			get {
				return ResourceManager.GetString("CantLoadItemDetailsCaption", resourceCulture);
			}
		}

		public static string CantLoadSampleValuesCaption {
			get {
				return ResourceManager.GetString("CantLoadSampleValuesCaption", resourceCulture);
			}
		}

		public static string CapeVerdeCaption {
			get {
				return ResourceManager.GetString("CapeVerdeCaption", resourceCulture);
			}
		}

		public static string CaptionCaption {
			get {
				return ResourceManager.GetString("CaptionCaption", resourceCulture);
			}
		}

		public static string CaptionColumnCaption {
			get {
				return ResourceManager.GetString("CaptionColumnCaption", resourceCulture);
			}
		}

		public static string CaptionEditorImportFileFilterCaption {
			get {
				return ResourceManager.GetString("CaptionEditorImportFileFilterCaption", resourceCulture);
			}
		}

		public static string CaptionEditorInvalidProviderMessage {
			get {
				return ResourceManager.GetString("CaptionEditorInvalidProviderMessage", resourceCulture);
			}
		}

		public static string CaptionEditorInvalidXmlImportFileMessage {
			get {
				return ResourceManager.GetString("CaptionEditorInvalidXmlImportFileMessage", resourceCulture);
			}
		}

		public static string CaptionsCaption {
			get {
				return ResourceManager.GetString("CaptionsCaption", resourceCulture);
			}
		}

		public static string CaptionsExportedMessage {
			get {
				return ResourceManager.GetString("CaptionsExportedMessage", resourceCulture);
			}
		}

		public static string CaptionsExportFailedMessage {
			get {
				return ResourceManager.GetString("CaptionsExportFailedMessage", resourceCulture);
			}
		}

		public static string CaptionsHaveChangedCaption {
			get {
				return ResourceManager.GetString("CaptionsHaveChangedCaption", resourceCulture);
			}
		}

		public static string CaptionsHaveChangedMessage {
			get {
				return ResourceManager.GetString("CaptionsHaveChangedMessage", resourceCulture);
			}
		}

		public static string CaptionsImportedMessage {
			get {
				return ResourceManager.GetString("CaptionsImportedMessage", resourceCulture);
			}
		}

		public static string CaptionsImportFailedMessage {
			get {
				return ResourceManager.GetString("CaptionsImportFailedMessage", resourceCulture);
			}
		}

		public static string CaptionsSavedMessage {
			get {
				return ResourceManager.GetString("CaptionsSavedMessage", resourceCulture);
			}
		}

		public static string CaseSensitiveSchemaPropertyCaption {
			get {
				return ResourceManager.GetString("CaseSensitiveSchemaPropertyCaption", resourceCulture);
			}
		}

		public static string CategoryFilterArgumentDescription {
			get {
				return ResourceManager.GetString("CategoryFilterArgumentDescription", resourceCulture);
			}
		}

		public static string CategoryFilterCaption {
			get {
				return ResourceManager.GetString("CategoryFilterCaption", resourceCulture);
			}
		}

		public static string CaymanIslandsCaption {
			get {
				return ResourceManager.GetString("CaymanIslandsCaption", resourceCulture);
			}
		}

		public static string CellAddressCaption {
			get {
				return ResourceManager.GetString("CellAddressCaption", resourceCulture);
			}
		}

		public static string CellDescription {
			get {
				return ResourceManager.GetString("CellDescription", resourceCulture);
			}
		}

		public static string CellReferenceCaption {
			get {
				return ResourceManager.GetString("CellReferenceCaption", resourceCulture);
			}
		}

		public static string CentralAfricanRepublicCaption {
			get {
				return ResourceManager.GetString("CentralAfricanRepublicCaption", resourceCulture);
			}
		}

		public static string CentralizedSettingsApplicationSettingsCaption {
			get {
				return ResourceManager.GetString("CentralizedSettingsApplicationSettingsCaption", resourceCulture);
			}
		}

		public static string CentralizedSettingsApplicationSettingsHeader {
			get {
				return ResourceManager.GetString("CentralizedSettingsApplicationSettingsHeader", resourceCulture);
			}
		}

		public static string CentralizedSettingsErrorCaption {
			get {
				return ResourceManager.GetString("CentralizedSettingsErrorCaption", resourceCulture);
			}
		}

		public static string CentralizedSettingsErrorMessage {
			get {
				return ResourceManager.GetString("CentralizedSettingsErrorMessage", resourceCulture);
			}
		}

		public static string CentralizedSettingsErrorTip {
			get {
				return ResourceManager.GetString("CentralizedSettingsErrorTip", resourceCulture);
			}
		}

		public static string CentralizedSettingsRevertedToLocal {
			get {
				return ResourceManager.GetString("CentralizedSettingsRevertedToLocal", resourceCulture);
			}
		}

		public static string CentralizedSettingsUseLocalSettings {
			get {
				return ResourceManager.GetString("CentralizedSettingsUseLocalSettings", resourceCulture);
			}
		}

		public static string CertificateAuthorityNotVerifiedMessage {
			get {
				return ResourceManager.GetString("CertificateAuthorityNotVerifiedMessage", resourceCulture);
			}
		}

		public static string CertificateErrorCaption {
			get {
				return ResourceManager.GetString("CertificateErrorCaption", resourceCulture);
			}
		}

		public static string CertificateErrorDescriptionCaption {
			get {
				return ResourceManager.GetString("CertificateErrorDescriptionCaption", resourceCulture);
			}
		}

		public static string CertificateExpiredMessage {
			get {
				return ResourceManager.GetString("CertificateExpiredMessage", resourceCulture);
			}
		}

		public static string CertificateNameMismatchMessage {
			get {
				return ResourceManager.GetString("CertificateNameMismatchMessage", resourceCulture);
			}
		}

		public static string CertificateNotFoundMessage {
			get {
				return ResourceManager.GetString("CertificateNotFoundMessage", resourceCulture);
			}
		}

		public static string CertificateNotYetValidMessage {
			get {
				return ResourceManager.GetString("CertificateNotYetValidMessage", resourceCulture);
			}
		}

		public static string CertificateRequestCouldNotBeDeletedMessage {
			get {
				return ResourceManager.GetString("CertificateRequestCouldNotBeDeletedMessage", resourceCulture);
			}
		}

		public static string CFrontDirectoryPropertyCaption {
			get {
				return ResourceManager.GetString("CFrontDirectoryPropertyCaption", resourceCulture);
			}
		}

		public static string CFrontFolderBrowserDescription {
			get {
				return ResourceManager.GetString("CFrontFolderBrowserDescription", resourceCulture);
			}
		}

		public static string CFrontTempFilesDirectoryPropertyCaption {
			get {
				return ResourceManager.GetString("CFrontTempFilesDirectoryPropertyCaption", resourceCulture);
			}
		}

		public static string ChadCaption {
			get {
				return ResourceManager.GetString("ChadCaption", resourceCulture);
			}
		}

		public static string ChangeAssignmentNameEmailMessageV2 {
			get {
				return ResourceManager.GetString("ChangeAssignmentNameEmailMessageV2", resourceCulture);
			}
		}

		public static string ChangeAssignmentNameEmailSubjectV1 {
			get {
				return ResourceManager.GetString("ChangeAssignmentNameEmailSubjectV1", resourceCulture);
			}
		}

		public static string ChangeDataSourceTypeMessage {
			get {
				return ResourceManager.GetString("ChangeDataSourceTypeMessage", resourceCulture);
			}
		}

		public static string ChangedBudgetAssignmentEmailMessageV1 {
			get {
				return ResourceManager.GetString("ChangedBudgetAssignmentEmailMessageV1", resourceCulture);
			}
		}

		public static string ChangedBudgetAssignmentEmailSubject {
			get {
				return ResourceManager.GetString("ChangedBudgetAssignmentEmailSubject", resourceCulture);
			}
		}
    }
}
