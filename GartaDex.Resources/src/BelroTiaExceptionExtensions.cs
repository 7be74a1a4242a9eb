/*
 * Turns exceptions into user-facing text drawn from the StringResources table. The Exception
 * overload hands any BelroTiaException to the BelroTiaException overload. That overload tests the
 * runtime type against a long ordered chain and returns on the first match. Simple cases return a
 * fixed resource or fill a format string from the exception's properties; the rest go to the
 * nested ExceptionMessage overloads through 'as' casts, which are null when the type does not
 * match. Some wrapper cases call back into the mapping for a BelroTia inner exception, and
 * certificate failures are built by the private helpers from the TLS policy flags and chain
 * status. Anything unmatched falls back to the exception's own Message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.ComponentModel;
using Jet.TagAPI.Reporting.Tag;

namespace GartaDex.Resources
{
    /// <summary>
    /// Extension methods for exception.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal static class BelroTiaExceptionExtensions
    {
        #region Public Nethods

        /// <summary>
        /// This is the entry point for any exception. Types outside the BelroTia family are not
        /// mapped and return their Message as is. A null argument throws, and the exception carries
        /// no parameter name.
        /// </summary>
        public static string GetJetErrorMessage(this Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException();
            BelroTiaException jetEx = ex as BelroTiaException;
            // The cast lets the BelroTiaException overload below do the per-type mapping.
            return jetEx == null ? ex.Message : jetEx.GetJetErrorMessage();
        }

        /// <summary>
        /// Walks the checks in source order and stops at the first one that fits. Because 'is' and
        /// 'as' also match derived types, an exception whose type derives from one tested earlier
        /// gets that earlier message. Moving a check can therefore change the text produced for any
        /// subtype. A null argument throws before any check runs, so every branch below can read
        /// the exception's members.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]		// We need to resolve each exception to a string
        public static string GetJetErrorMessage(this BelroTiaException ex)
        {
            if (ex == null)
                throw new ArgumentNullException();

            // Types that carry data are cast with 'as' so their properties can fill format
            // placeholders. Here the FilterField of the exception becomes {0} of the template.
            EmptyFilterException emptyFilterEx = ex as EmptyFilterException;
            if (emptyFilterEx != null)
                return String.Format(StringResources.EmptyFilterErrorMessage, emptyFilterEx.FilterField);
            // Cases that need no data from the exception use a plain 'is' test and return the
            // resource text unchanged. Most of the checks down to the company case follow this
            // shape.
            if (ex is EmptyFilterFieldException)
                return StringResources.EmptyFilterFieldMessage;
            if (ex is CorruptRecordKeyException)
                return StringResources.CorruptRecordKeyMessage;
            if (ex is ArrayFilterNotSupportedException)
                return StringResources.ArrayFilterNotSupportedMessage;
            if (ex is LimitNotSupportedException)
                return StringResources.LimitNotAllowedWithSumMessage;
            if (ex is CancellationException)
                return StringResources.OperationCancelledMessage;
            if (ex is InvalidBlankFilterException)
                return StringResources.InvalidBlankFilterMessage;
            if (ex is CompaniesNotSupportedException)
                return StringResources.CompaniesNotSupportedMessage;
            if (ex is LinkFiltersNotSupportedException)
                return StringResources.LinkFiltersNotSupportedMessage;
            if (ex is FormulaFieldsNotSupportedException)
                return StringResources.FormulaFieldsNotSupportedMessage;
            if (ex is FlowFieldNotSupportedException)
                return StringResources.FlowFieldsNotSupportedMessage;
            if (ex is KeysNotSupportedException)
                return StringResources.KeyEqualsNotSupportedMessage;
            if (ex is CubeValueNotSupportedException)
                return StringResources.CubeValueNotSupportedMessage;
            if (ex is LimitPercentageNotSupportedException)
                return StringResources.LimitPercentageNotSupportedMessage;
            if (ex is SortBySumNotSupportedException)
                return StringResources.SortBySumNotSupportedMessage;
            if (ex is FlowFiltersNotSupportedInFieldCacheException)
                return StringResources.InvalidFieldCacheFlowFiltersMessage;
            if (ex is NestedLinksFieldNotSupportedException)
                return StringResources.NestedLinkFieldsNotSupportedByDataProviderMessage;
            if (ex is FriendlyNamesNotInstalledException)
                return StringResources.FriendlyNamesNotInstalledMessage;
            if (ex is NavClientVersionIncompatibleException)
                return StringResources.NavClientIncompatibleMessage;
            // Here and in every other String.Format call that passes Environment.NewLine first,
            // the template uses {0} as a line break. The text is split with the current platform's
            // newline rather than a fixed character.
            if (ex is Nav2013DataSourceIncompatibleException)
                return String.Format(StringResources.Nav2013DataSourceIncompatibleMessage, Environment.NewLine);
            if (ex is BusinessCentralDataSourceIncompatibleException)
                return String.Format(StringResources.BusinessCentralDataSourceIncompatibleMessage, Environment.NewLine);
            if (ex is NavLicenseExpiredException)
                return StringResources.NavLicenseExpiredMessage;
            if (ex is NavLicenseCFrontNotFoundException)
                return StringResources.NavLicenseMissingCFrontMessage;
            if (ex is NavWebServiceConfigurationException)
                return StringResources.NavWebServiceConfigurationRequiredMessage;
            if (ex is NavDatabaseConversionException)
                return StringResources.NavDatabaseConversionMessage;
            // Uses the same pattern as the two data-source cases above: the only argument is a
            // line break, placed wherever the resource puts {0}.
            if (ex is NavLocalDatabaseInUseException)
                return String.Format(StringResources.LocalConnectionAlreadyOpenMessage, Environment.NewLine);
            if (ex is NavDrilldownInvalidException)
                return StringResources.DrilldownSpecialFiltersInvalidMessage;
            if (ex is CalcFieldNotSupportedException)
                return StringResources.CalcFieldNotSupportedMessage;
            if (ex is CalcFieldInLinkFieldNotSupportedException)
                return StringResources.CalcFieldNotAllowedInLinkFieldMessage;
            if (ex is NavAdvancedDimensionNotSupportedException)
                return StringResources.AdvancedDimensionNotSupportedMessage;
            // The same credentials resource is also returned by the InvalidNavCredentialsException
            // test further down, so either type yields identical text.
            if (ex is NavLoginFailedException)
                return StringResources.InvalidNavCredentialsMessage;
            if (ex is OpenEndedRangeFiltersNotSupportedException)
                return StringResources.OpenEndedRangeFilterNotAllowedMessage;
            if (ex is CalculatedMeasureNotSupportedException)
                return StringResources.CalculatedMeasureWithMultiLevelFilterNotAllowedMessage;
            if (ex is MeasureNotSupportedException)
                return StringResources.MeasureNotAllowedInQueryMessage;
            if (ex is CubeDimensionRequiredException)
                return StringResources.MeasuresOnlyNotAllowedInQueryMessage;
            // {0} is a line break and {1} is this exception's own Message, so the underlying
            // detail appears after the localized heading.
            if (ex is NavObjectsLoadException)
                return String.Format(StringResources.CorruptNavObjectsFileMessage, 
                    Environment.NewLine, 
                    ex.Message);

            if (ex is NavigatorUserAccessRulesLoadException)
            {
                // When the inner exception is one of ours, its own localized message is used,
                // which may recurse. Otherwise the outer exception's text is used. The inner
                // message's own type is ignored when it is not a BelroTiaException.
                return String.Format(StringResources.NavigatorUserAccessRulesErrorMessage,
                    Environment.NewLine,
                    ex.InnerException is BelroTiaException jetEx ? jetEx.GetJetErrorMessage() : ex.Message);
            }

            // Like the objects-load case, the compilation and invocation messages put the raw
            // Message after a line break, keeping the technical detail visible to the user.
            if (ex is NavWebServiceCompilationException)
                return String.Format(StringResources.WebServiceAssemblyCompilationFailedMessage, Environment.NewLine, ex.Message);
            if (ex is NavWebServiceInvocationException)
                return String.Format(StringResources.WebServiceInvocationFailedMessage, Environment.NewLine, ex.Message);
            if (ex is NavWebServiceOffice365AuthorizationEmptyConfigurationException)
                return StringResources.MissingOffice365AuthorizationConfigurationValuesMessage;
            if (ex is NavWebServiceOffice365AuthorizationNotAuthorizedException)
                return StringResources.Office365AuthenticationNotAuthorized;
            // Any type deriving from DataProviderException that is tested further down never
            // reaches its own branch, because this test matches it first.
            if (ex is DataProviderException)
                return String.Format(StringResources.DataProviderErrorMessage, Environment.NewLine, ex.Message);
            if (ex is AggregateCubeQueryNotSupportedException)
                return StringResources.InvalidCubeDataSourceAggregateQueryMessage;
            
            // Uses the same DuplicateCubeLevelKeyMessage template as the
            // CubeLevelDuplicateKeyException overload below. Here it is filled from MemberName as
            // {0} and LevelName as {1}, not from Value and Level.
            var duplicateCubeLevelKeyEx = ex as DuplicateCubeLevelKeyException;
            if (duplicateCubeLevelKeyEx != null)
                return String.Format(StringResources.DuplicateCubeLevelKeyMessage, duplicateCubeLevelKeyEx.MemberName, duplicateCubeLevelKeyEx.LevelName);

            if (ex is DrilldownServerUndefinedException)
                return StringResources.NoDrilldownServerDefinedMessage;
            if (ex is BinaryFieldNotSupportedWithCalcFiltersException)
                return StringResources.BinaryFieldNotSupportedWithCalcFiltersMessage;
            if (ex is RemoteDataServiceCommunicationException)
                return StringResources.RemoteDataServiceCommunicationExceptionMessage;
            if (ex is RemoteDataServiceTimeoutException)
                return StringResources.RemoteDataServiceTimeoutMessage;
            if (ex is RemoteDataServiceServerNotSpecifiedException)
                return StringResources.RemoteDataServiceServerNotSpecifiedMessage;
            if (ex is SettingsFileCannotBeAccessedException)
                return StringResources.ApplicationSettingsFileCouldNotBeAccessedMessage;
            if (ex is SettingsNotSavedException)
                return StringResources.ApplicationSettingsNotSavedMessage;
            if (ex is SettingsDirectoryNotFoundException)
                return StringResources.ApplicationSettingsNotSavedDirectoryNotFoundMessage;
            // The second argument is a literal edition name, not a resource, so it stays the same
            // in every culture.
            if (ex is InvalidSimulatedExpressConfigurationException)
                return String.Format(StringResources.SimulationModeDisabledMessageV2, "Jet Basics");
            if (ex is NoDataSourceException)
                return StringResources.NoDataSourceMessage;
            if (ex is InvalidAccessTokenException)
                return StringResources.BadAccessTokenMessageV2;
            if (ex is InvalidNavCredentialsException)
                return StringResources.InvalidNavCredentialsMessage;
            if (ex is MissingIisCredentialsException)
                return StringResources.MissingIisCredentialsMessage;
            if (ex is WorkbookDoesNotContainReportException)
                return StringResources.WorkbookDoesNotContainReportMessage;
            if (ex is NpCodeunitNotSupportedForDataSourceException)
                return StringResources.NPCodeunitNonNavDataSourceMessage;
            
            // This case and the link-sum, flow-field and formula syntax cases below all put the
            // offending Field text into {0}. The special-field case also passes FilterField as
            // {1}.
            var linkFieldEx = ex as InvalidLinkFieldSyntaxException;
            if (linkFieldEx != null)
                return String.Format(StringResources.InvalidLinkFieldSyntaxMessage, linkFieldEx.Field);

            if (ex is InvalidFiltersForLinkFieldException)
                return StringResources.InvalidFiltersForLinkFieldMessage;
            if (ex is LinkFieldMissingTableException)
                return StringResources.LinkFieldMissingTableMessage;
            if (ex is LinkFieldMissingFieldException)
                return StringResources.LinkFieldMissingFieldMessage;

            var linkSumMissingTableEx = ex as LinkSumMissingTableException;
            if (linkSumMissingTableEx != null)
                return String.Format(StringResources.LinkSumMissingTableMessage, linkSumMissingTableEx.Field);

            if (ex is LinkSumNotAllowedOnPrimaryTableException)
                return StringResources.LinkSumNotAllowedOnPrimaryTableMessage;

            var linkSumMissingFieldEx = ex as LinkSumMissingFieldException;
            if (linkSumMissingFieldEx != null)
                return String.Format(StringResources.LinkSumMissingFieldMessage, linkSumMissingFieldEx.Field);

            var specialFieldMissingFilterEx = ex as SpecialFieldMissingFilterException;
            // The template needs both names: {0} is the special field and {1} is the filter field
            // it was missing.
            if (specialFieldMissingFilterEx != null)
                return String.Format(StringResources.SpecialFieldMissingFilterMessage, specialFieldMissingFilterEx.Field, specialFieldMissingFilterEx.FilterField);

            var invalidLinkSumSyntaxEx = ex as InvalidLinkSumSyntaxException;
            if (invalidLinkSumSyntaxEx != null)
                return String.Format(StringResources.InvalidLinkSumSyntaxMessage, invalidLinkSumSyntaxEx.Field);

            var flowFieldMissingFieldEx = ex as FlowFieldMissingFieldException;
            if (flowFieldMissingFieldEx != null)
                return String.Format(StringResources.FlowFieldMissingFieldMessage, flowFieldMissingFieldEx.Field);

            var missingFlowFilterFieldEx = ex as MissingFlowFilterFieldException;
            if (missingFlowFilterFieldEx != null)
                return String.Format(StringResources.MissingFlowFilterFieldMessage, missingFlowFilterFieldEx.Field);

            var invalidFlowFieldSyntaxEx = ex as InvalidFlowFieldSyntaxException;
            if (invalidFlowFieldSyntaxEx != null)
                return String.Format(StringResources.InvalidFlowFieldSyntaxMessage, invalidFlowFieldSyntaxEx.Field);

            var formulaFieldMissingFormulaEx = ex as FormulaFieldMissingFormulaException;
            if (formulaFieldMissingFormulaEx != null)
                return String.Format(StringResources.FormulaFieldMissingFormulaMessage, formulaFieldMissingFormulaEx.Field);            
            
            var invalidFormulaSyntaxEx = ex as InvalidFormulaSyntaxException;
            if (invalidFormulaSyntaxEx != null)
                return String.Format(StringResources.InvalidFormulaSyntaxMessage, invalidFormulaSyntaxEx.Field);
            if (ex is InvalidReturnEndOfPeriodException)
                return StringResources.InvalidReturnEndOfPeriodMessage;
            // Two values fill this template: a resource caption for the data source type as {0}
            // and a literal name as {1}.
            if (ex is NavCFrontDataSourceNotSupportedException)
                return String.Format(StringResources.NimbusDataSourceNotSupportedMessageV1,
                    StringResources.NewDataSourceTypeNavision2009Caption, "Jet Hub");
            if (ex is InvalidActivationCodeFormatException)
                return StringResources.InvalidActivationCodeFormatMessage;
            if (ex is SqlEqualsNotSupportedException)
                return StringResources.SqlEqualsNotSupportedMessage;
            if (ex is InvalidSqlEqualsLinkEqualsException)
                return StringResources.InvalidSqlEqualsLinkEqualsMessage;
            if (ex is InvalidSqlEqualsFieldsMessageException)
                return StringResources.InvalidSqlEqualsFieldsMessage;
            if (ex is InvalidSqlEqualsFunctionException)
                return StringResources.InvalidSqlEqualsMessage;
            if (ex is InvalidSqlEqualsSyntaxException)
                return StringResources.InvalidSqlEqualsSyntaxMessage;
            if (ex is InvalidSqlEqualsSortBySumException)
                return StringResources.InvalidSqlEqualsSortBySumMessage;
            if (ex is InvalidSqlEqualsSortTagException)
                return StringResources.InvalidSqlEqualsSortTagMessage;
            if (ex is ReportFatalErrorException)
                return StringResources.ExternalReportRunProcessCrashedMessage;
            // The template receives only a line break, placed wherever the resource puts {0}.
            if (ex is InvalidWarehouseDataSourceServerInfoException)
                return String.Format(StringResources.ServerNotProvidedErrorMessageV2, Environment.NewLine);
            if (ex is DatabaseMissingException)
                return StringResources.DatabaseMissingMessage;
            if (ex is HostNameMissingException)
                return StringResources.HostNameMissingMessage;
            if (ex is PortNumberMissingException)
                return StringResources.PortNumberMissingMessage;
            if (ex is MissingFileNameException)
                return StringResources.MissingFileNameMessage;
            if (ex is RemoteDataServiceVersionIncompatibleException)
                return StringResources.RDSVersionIncompatibleMessage;

            // One 'message' variable is the out target for every TryGetMessage call below. Each
            // overload sets it to empty before deciding, so a false return never carries text over
            // from an earlier call.
            string message;
            // The 'as' cast yields null for any other type, and overload resolution picks the
            // TryGetMessage that takes this static type. The null makes it return false, and the
            // chain moves on. This delegated case sits among the plain type tests, so its position
            // in the order decides its precedence.
            if (ExceptionMessage.TryGetMessage(ex as InvalidCompanyException, out message))
                return message;
            if (ex is ReportOptionLookupNotDefinedException)
                return StringResources.ReportOptionLookupNotDefinedMessage;
            if (ex is BusinessCentralDataSourceConnectingToNavException)
                return StringResources.BusinessCentralConnectingToNavMessage2;
            if (ex is InvalidUsernamePasswordException)
                return StringResources.InvalidAccountMessageV3;
            if (ex is Office365LoginCancelledException)
                return StringResources.Office365LoginCancelledMessage;
            if (ex is DataChangedDuringBatchExecutionException)
                return StringResources.DataChangedDuringBatchExecutionMessage;
            // Three values fill the template: two tag captions from TagResources as {0} and {1},
            // and a data source type caption as {2}.
            if (ex is BCBinaryQueriesNotSupportedException)
                return String.Format(StringResources.UnsupportedBinaryQueryBCDataSourceMessage, TagResources.Picture, TagResources.BinaryText, StringResources.DataSourceType_BusinessCentralWebServiceCloud);

            // From here to the final fallback every case is delegated. A call that returns false
            // falls through to the next one, and the same first-match ordering applies as with the
            // 'is' tests above.
            if (ExceptionMessage.TryGetMessage(ex as InvalidTableException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidKeyException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as RecordKeyNotSupportedException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidFieldException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidSortFieldException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as DisabledFieldException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidSumFieldException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as BinaryFieldNotSupportedException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as BinaryFieldRequiredException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as FlowFieldRequiredException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as FlowFilterFieldRequiredException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as TimeFieldNotSupportedAsLinkException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as FieldNotFoundInFieldCacheException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidConnectionStringException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidGpGlSegmentException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavClientNotFoundException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavClientVersionUnsupportedException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavLicenseNotFoundException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavCodeunitIncompatibleException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavCodeunitIncompatibleRevisionException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavCodeunitNotFoundException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavCodeunitFunctionNotFoundException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavCodeunitFunctionArgumentCountException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavCodeunitArgumentConversionException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavWebServiceUrlException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavWebServiceWSDLException, out message))
                return message;
            // This overload, the multi-factor one below and the activation one further down return
            // false when there is no inner exception. Such an exception passes on to later checks
            // and, if none match, ends at its own Message.
            if (ExceptionMessage.TryGetMessage(ex as NavWebServiceOffice365AuthorizationInvalidConfigurationException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavWebServiceOffice365AuthorizationMultiFactorAuthenticationException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavAdvancedDimensionRelationshipNotFoundException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as AdvancedDimensionsLoadException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavigatorBusinessObjectMappingInvalidException, out message))
                return message;
            // Builds a multi-line text whose layout depends on whether Message, Module and Code
            // are set; see the overload for the exact cases.
            if (ExceptionMessage.TryGetMessage(ex as JetFrontException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidMeasureException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as CubeLevelDuplicateKeyException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as CubeDimensionAmbiguousException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as CubeHierarchyAmbiguousException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as CubeDimensionSortNotSupportedException, out message))
                return message;
            // The filter overload also checks for three more specific filter types inside its own
            // body, so those types need no entry in this chain.
            if (ExceptionMessage.TryGetMessage(ex as InvalidFilterException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavTablePermissionException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as UpperLimitRequiredException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidVirtualTableLinkFilterException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as ImpersonationException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidCalcFieldValueException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NavRecordIDFieldTypeNotSupportedException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidSettingTypeException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as CorruptSettingsFileException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as CorruptSettingsFileBackedUpAndReplacedException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidSettingValueException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidAppDatabaseLinkTableException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as CorruptJetActivationTokenException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as ActivationFailedException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as RemoteDataServiceEndpointNotFoundException, out message))
                return message;
            // This case and the serialization case two calls below both report a type name
            // together with the exception's Message.
            if (ExceptionMessage.TryGetMessage(ex as ExceptionInfoDeserializationException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidWebClientDrilldownCultureException, out message))
                return message;
            // The certificate case does not use a resource template directly. It assembles its
            // text from the TLS policy flags, the certificate dates and the chain status.
            if (ExceptionMessage.TryGetMessage(ex as RemoteDataServiceCertificateValidationException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NimbusCircularReferenceException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as ExceptionSerializationException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidDataSourceException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidDateException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidPeriodTypeException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as ReportRunFailedException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as DataSourceDoesNotSupportGpGLException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidWhatArgumentException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidArrayArgumentException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as ExpressDoesNotSupportFormulaFieldsException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as ExpressDoesNotSupportLinkEqualsException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidSqlEqualsKeywordException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as InvalidSqlEqualsFilterFieldFormatException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as NimbusCellCalculationException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as UnsupportedReportUploadFileTypeException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as ExpiredJetFinancialsFeatureException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as ReportOptionLookupFailedException, out message))
                return message;
            if (ExceptionMessage.TryGetMessage(ex as ReportOptionLookupInvalidFormulaException, out message))
                return message;
            // Reached when no check above matched, or when a delegated overload declined because a
            // required inner exception was missing. The exception's own unmapped Message is
            // returned.
            return ex.Message;
        }

        #endregion

        #region Private Static Methods
        /// <summary>
        /// Builds a multi-line explanation of a failed server certificate check. Its caller in this
        /// class is the RemoteDataServiceCertificateValidationException overload. Date problems
        /// come first, followed by lines chosen from the policy flags. Each line ends with a
        /// newline, and the final one is trimmed off.
        /// </summary>
        private static string GetCertificateErrorMessage(SslPolicyErrors sslPolicyErrors, X509Certificate2 certificate, System.Collections.Generic.IEnumerable<X509ChainStatus> chainStatus)
        {
            StringBuilder message = new StringBuilder();

            // Without a certificate the date checks are impossible, so the generic validation
            // message is used as the opening text instead.
            if (certificate != null)
            {
                // NotBefore and NotAfter are reported in local time, so comparing with
                // DateTime.Now keeps both sides in the same zone. For a certificate whose NotAfter
                // is in the past, the expired line is added here.
                if (DateTime.Now > certificate.NotAfter)
                    message.Append(string.Format("{0}{1}", StringResources.CertificateExpiredMessage, Environment.NewLine));
                if (DateTime.Now < certificate.NotBefore)
                    message.Append(string.Format("{0}{1}", StringResources.CertificateNotYetValidMessage, Environment.NewLine));
            }
            else
                message.Append(StringResources.RemoteDataServiceCertificateValidationExceptionMessage);

            // The switch compares the whole flag value, so only these six exact combinations add
            // text. SslPolicyErrors.None, or any other combination, adds nothing beyond the date
            // or generic text above. For a certificate with valid dates and no flags, the result
            // is an empty string.
            switch (sslPolicyErrors)
            {
                // With all three flags set, the chain details come first, then the name mismatch,
                // then the not-found line. The two-flag cases below keep the same relative order.
                case SslPolicyErrors.RemoteCertificateNotAvailable | SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateChainErrors:
                    AppendChainErrors(message, chainStatus);
                    AppendNameMismatchError(message);
                    AppendNotFoundError(message);
                    break;
                case SslPolicyErrors.RemoteCertificateNotAvailable | SslPolicyErrors.RemoteCertificateChainErrors:
                    AppendChainErrors(message, chainStatus);
                    AppendNotFoundError(message);
                    break;
                case SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateChainErrors:
                    AppendChainErrors(message, chainStatus);
                    AppendNameMismatchError(message);
                    break;
                case SslPolicyErrors.RemoteCertificateNameMismatch:
                    AppendNameMismatchError(message);
                    break;
                case SslPolicyErrors.RemoteCertificateChainErrors:
                    AppendChainErrors(message, chainStatus);
                    break;
                case SslPolicyErrors.RemoteCertificateNotAvailable:
                    AppendNotFoundError(message);
                    break;
            }

            // TrimEnd drops the newline left by the last appended line. For example, an expired
            // certificate with only a name mismatch gives the expired line, a newline and the
            // mismatch line, with nothing trailing.
            return message.ToString().TrimEnd();
        }

        /// <summary>
        /// Adds one line per chain status entry that carries useful text. The entries come straight
        /// from the certificate validation exception's ChainStatus.
        /// </summary>
        private static void AppendChainErrors(StringBuilder message, System.Collections.Generic.IEnumerable<X509ChainStatus> chainStatus)
        {
            if (chainStatus.Any())
            {
                chainStatus.ForEach(status =>
                {
                    // Entries whose Status is exactly NotTimeValid are skipped, because the date
                    // checks in the caller already report expiry or early use. Entries whose text
                    // is empty, or only whitespace, also become empty after TrimEnd and are
                    // skipped. Kept entries are trimmed at the end and each goes on its own line.
                    if (status.Status != X509ChainStatusFlags.NotTimeValid && !String.IsNullOrEmpty(status.StatusInformation.TrimEnd()))
                        message.Append(string.Format("{0}{1}", status.StatusInformation.TrimEnd(), Environment.NewLine));
                });
            }
        }

        /// <summary>
        /// Both single-line appenders end their text with Environment.NewLine so that lines added
        /// after them start fresh. The caller trims the newline left at the very end.
        /// </summary>
        private static void AppendNameMismatchError(StringBuilder message)
        {
            message.Append(string.Format("{0}{1}", StringResources.CertificateNameMismatchMessage, Environment.NewLine));
        }

        private static void AppendNotFoundError(StringBuilder message)
        {
            message.Append(string.Format("{0}{1}", StringResources.CertificateNotFoundMessage, Environment.NewLine));
        }

        #endregion

        #region ExceptionMessage class

        /// <summary>
        /// Holds one TryGetMessage overload per exception type that needs formatted text. The
        /// dispatch passes an 'as' cast, so the argument's static type selects the overload and a
        /// null argument means the exception was some other type. Each overload sets the out value
        /// to empty first, returns false for null, and otherwise formats the text and returns true.
        /// </summary>
        private static class ExceptionMessage
        {
            /// <summary>
            /// The Company property becomes {0} of the template. For a company value of "Main", the
            /// message reads as the resource text with "Main" in the placeholder.
            /// </summary>
            public static bool TryGetMessage(InvalidCompanyException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = string.Format(StringResources.InvalidCompanySpecifyDefaultMessage, ex.Company);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidTableException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = string.Format(StringResources.InvalidTableMessage, ex.Table);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// The key case reports the Table, not a key name, as does the record-key case below.
            /// </summary>
            public static bool TryGetMessage(InvalidKeyException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = string.Format(StringResources.InvalidKeySpecifiedMessage, ex.Table);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(RecordKeyNotSupportedException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = string.Format(StringResources.NoPrimaryKeyMessage, ex.Table);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// The field cases from here through the field-cache case differ only in the resource
            /// used. Each one puts the exception's Field into {0}.
            /// </summary>
            public static bool TryGetMessage(InvalidFieldException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = string.Format(StringResources.InvalidFieldMessage, ex.Field);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidSortFieldException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = string.Format(StringResources.InvalidSortFieldMessage, ex.Field);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(DisabledFieldException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = string.Format(StringResources.DisabledFieldMessage, ex.Field);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidSumFieldException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = string.Format(StringResources.InvalidSumFieldMessage, ex.Field);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(BinaryFieldNotSupportedException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = string.Format(StringResources.BinaryFieldNotAllowedMessage, ex.Field);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(BinaryFieldRequiredException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = string.Format(StringResources.BinaryFieldRequiredMessage, ex.Field);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(FlowFieldRequiredException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = string.Format(StringResources.FlowFieldRequiredMessage, ex.Field);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(FlowFilterFieldRequiredException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = string.Format(StringResources.FlowFilterFieldRequiredMessage, ex.Field);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(TimeFieldNotSupportedAsLinkException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = string.Format(StringResources.TimeFieldNotAllowedAsLinkMessage, ex.Field);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(FieldNotFoundInFieldCacheException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = string.Format(StringResources.FieldNotInFieldCacheMessage, ex.Field);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// A null or empty ProviderMessage is replaced by the provider-not-specified resource,
            /// so {1} is never blank. {0} is a line break.
            /// </summary>
            public static bool TryGetMessage(InvalidConnectionStringException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = String.Format(StringResources.InvalidConnectionStringMessage, Environment.NewLine,
                              String.IsNullOrEmpty(ex.ProviderMessage)
                                  ? StringResources.ProviderNotSpecifiedMessage
                                  : ex.ProviderMessage);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidGpGlSegmentException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // {0} is the segment that failed and {1} is the segment count, so the user
                    // sees both the bad value and the expected amount.
                    message = String.Format(StringResources.InvalidSegmentMessage, ex.InvalidSegment, ex.SegmentCount);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavClientNotFoundException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // {0} is the executable name and {1} the directory that was searched.
                    message = String.Format(StringResources.NavClientMissingMessage, ex.ExeName, ex.Directory);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavClientVersionUnsupportedException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The text depends on the running edition. In the express or simulated-express
                    // editions, the edition name from the ProductManager singleton fills the
                    // template. Otherwise a fixed unsupported-version resource is used.
                    message = ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress
                                  ? String.Format(StringResources.UnsupportedExpressNavVersionMessageV2,
                                      ProductManager.Instance.Edition)
                                  : StringResources.UnsupportedNavVersionMessage;
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavLicenseNotFoundException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // Only the searched Directory is reported, as {0}.
                    message = String.Format(StringResources.NavLicenseMissingMessage, ex.Directory);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavCodeunitIncompatibleException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // {0} is a line break, {1} the compatible version and {2} the version actually
                    // found.
                    message = String.Format(StringResources.MismatchedCodeunitVersionMessage, Environment.NewLine, ex.CompatibleVersion, ex.Version);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavCodeunitIncompatibleRevisionException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // Unlike the version case above, {2} is the compatible revision, not the found
                    // one. Both values shown come from the exception's compatibility information.
                    message = String.Format(StringResources.CodeunitRevisionNotCompatibleMessage, Environment.NewLine, ex.CompatibleVersion, ex.CompatibleRevision);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavCodeunitNotFoundException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = String.Format(StringResources.CodeunitDoesNotExistMessage, ex.Codeunit);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavCodeunitFunctionNotFoundException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // {0} is the function name and {1} the codeunit that was searched for it.
                    message = String.Format(StringResources.FunctionDoesNotExistMessage, ex.Function, ex.Codeunit);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavCodeunitFunctionArgumentCountException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The function name is {0}, the expected argument count {1} and the count
                    // actually given {2}. For example, expected 2 and given 3 shows both numbers.
                    message = String.Format(StringResources.WrongNumberOfArgumentsMessage, ex.Function, ex.ArgsExpected, ex.ArgsSpecified);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavCodeunitArgumentConversionException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // {0} is the argument name and {1} the type it could not be converted to.
                    message = String.Format(StringResources.ArgumentConversionFailedMessage, ex.Name, ex.Type);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavWebServiceUrlException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // In this template the line break is {1}, between the Url as {0} and the
                    // Message as {2}, rather than first as in most other templates. The WSDL case
                    // below uses the same argument order.
                    message = String.Format(StringResources.InvalidUrlMessage, ex.Url, Environment.NewLine, ex.Message);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavWebServiceWSDLException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = String.Format(StringResources.InvalidWebServiceWsdlMessage, ex.Url, Environment.NewLine, ex.Message);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavWebServiceOffice365AuthorizationInvalidConfigurationException ex, out string message)
            {
                message = string.Empty;
                // The detail shown is the inner exception's message, so a missing inner exception
                // makes this overload return false instead of formatting.
                if (ex != null && ex.InnerException != null)
                {
                    message = String.Format(StringResources.InvalidOffice365AuthorizationConfigurationValuesMessage, Environment.NewLine, ex.InnerException.Message);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavWebServiceOffice365AuthorizationMultiFactorAuthenticationException ex, out string message)
            {
                message = string.Empty;
                // An inner exception is required here as well, even though the text is a fixed
                // resource and the inner message is not shown.
                if (ex != null && ex.InnerException != null)
                {
                    message = String.Format(StringResources.InvalidOffice365MultiFactorAuthenticationRequired);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavAdvancedDimensionRelationshipNotFoundException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The Table whose dimension relationship was not found becomes {0}.
                    message = String.Format(StringResources.NavDimensionRelationshipNotFoundMessage, ex.Table);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(AdvancedDimensionsLoadException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {

                    // As with the user access rules above, a BelroTia inner exception is rendered
                    // with its own localized message. Anything else falls back to the outer
                    // Message.
                    message = String.Format(StringResources.AdvancedDimensionsCouldNotBeLoadedMessage,
                        Environment.NewLine,
                        ex.InnerException is BelroTiaException jetEx ? jetEx.GetJetErrorMessage() : ex.Message);
                    // Returns true whichever detail was chosen, so this exception type never
                    // reaches the final Message fallback.
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavigatorBusinessObjectMappingInvalidException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // {0} is the business object name and {1} a line break. {2} is the localized
                    // text of a BelroTia inner exception, which may recurse through
                    // GetJetErrorMessage, or else this exception's own Message.
                    message = String.Format(StringResources.BusinessObjectFieldMappingInvalidMessage,
                        ex.BusinessObject,
                        Environment.NewLine,
                        ex.InnerException is BelroTiaException jetEx ? jetEx.GetJetErrorMessage() : ex.Message);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(JetFrontException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    var error = new StringBuilder();

                    // The generic unknown-error text is used only when Message is empty and Code
                    // is zero. A nonzero Code or any Message gives the detailed form.
                    if (String.IsNullOrEmpty(ex.Message) && ex.Code == 0)
                        error.Append(StringResources.NavUnknownCFrontErrorMessage);
                    else
                    {
                        // The header is followed by two line breaks, which leave a blank line
                        // before the detail.
                        error.Append(StringResources.NavCFrontErrorMessage);
                        error.Append(Environment.NewLine);
                        error.Append(Environment.NewLine);

                        // A non-empty Message is shown as is, and Module and Code are then left
                        // out.
                        if (!String.IsNullOrEmpty(ex.Message))
                            error.Append(ex.Message);
                        else
                        {
                            // With no Message, the module and code captions are shown instead. For
                            // example, Module 3 and Code 1234 give the module caption with 3, a
                            // newline, then the code caption with 1234 and a newline. When Module
                            // is 0 its line is left out.
                            if (ex.Module != 0)
                            {
                                error.AppendFormat(StringResources.NavCFrontErrorModuleCaption, ex.Module);
                                error.Append(Environment.NewLine);
                            }

                            error.AppendFormat(StringResources.NavCFrontErrorCodeCaption, ex.Code);
                            error.Append(Environment.NewLine);
                        }
                    }

                    message = error.ToString();
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidMeasureException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The Member that was not a valid measure becomes {0}.
                    message = String.Format(StringResources.InvalidMeasuresEqualsFieldMessage, ex.Member);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(CubeLevelDuplicateKeyException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // Uses the same template as the DuplicateCubeLevelKeyException case in the
                    // dispatch. Here {0} is the duplicate Value and {1} the Level.
                    message = String.Format(StringResources.DuplicateCubeLevelKeyMessage, ex.Value, ex.Level);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(CubeDimensionAmbiguousException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = String.Format(StringResources.DimensionWithMultipleHierarchiesMessage, ex.Dimension);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(CubeHierarchyAmbiguousException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = String.Format(StringResources.HierarchyWithMultipleLevelsMessage, ex.Hierarchy);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(CubeDimensionSortNotSupportedException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // An empty ConflictingDimension means the sort dimension was simply not
                    // returned, so only SortDimension is reported. Otherwise the second template
                    // names both the sort dimension and the dimension it conflicts with.
                    message = String.IsNullOrEmpty(ex.ConflictingDimension) ?
                        String.Format(StringResources.SortFieldsNotReturnedInCubeRecordQueryMessage, ex.SortDimension) :
                        String.Format(StringResources.SortFieldInSameHierarchyAsFieldMessage, ex.SortDimension, ex.ConflictingDimension);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidFilterException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The base text names the offending Filter. The subtype checks below either
                    // append to it after two spaces or replace it.
                    message = String.Format(StringResources.InvalidFilterMessage, ex.Filter);
                    // The flow-filter test comes first and returns at once, so its detail is the
                    // only text added for that type.
                    if (ex is InvalidFlowFilterException)
                    {
                        message = String.Format("{0}  {1}", message, StringResources.InvalidFlowFilterMessage);
                        return true;
                    }

                    var invalidMeasureFilterEx = ex as InvalidMeasureFilterException;
                    if (invalidMeasureFilterEx != null)
                    {
                        // A measure filter with empty Filter text replaces the whole message with
                        // the not-allowed resource. Otherwise the measure detail is appended after
                        // two spaces to the base text.
                        message = String.IsNullOrEmpty(invalidMeasureFilterEx.Filter) ?
                            StringResources.MeasureFilterNotAllowedMessage :
                            String.Format("{0}  {1}", message, StringResources.InvalidMeasureFilterMessage);
                        return true;
                    }

                    var invalidDimensionFilterEx = ex as InvalidCubeDimensionFilterException;
                    if (invalidDimensionFilterEx != null)
                    {
                        // An empty ExpectedToken selects the literal-expected template with only
                        // FoundToken. Otherwise the text reports both the expected token and the
                        // token found.
                        var dimensionFilterMessage = String.IsNullOrEmpty(invalidDimensionFilterEx.ExpectedToken) ?
                            String.Format(StringResources.FilterLiteralExpectedMessage, invalidDimensionFilterEx.FoundToken) :
                            String.Format(StringResources.FilterExpectedMessage, invalidDimensionFilterEx.ExpectedToken, invalidDimensionFilterEx.FoundToken);

                        message = String.Format("{0}  {1}", message, dimensionFilterMessage);
                    }
                    // Plain filter exceptions and the dimension case both reach this return. A
                    // plain one keeps only the base text built above.
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavTablePermissionException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {

                    // The literal "TableData" is {0} and the Table is {1}, so the required
                    // permission is described by its object kind and table.
                    message = String.Format(StringResources.NavRequiredPermissionMessage, "TableData", ex.Table);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(UpperLimitRequiredException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = String.Format(StringResources.UpperLimitRequiredMessage, ex.Field);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidVirtualTableLinkFilterException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = String.Format(StringResources.InvalidVirtualTableLinkFilterMessage, ex.Table);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(ImpersonationException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // When Win32ErrorCode is set, a Win32Exception is built from it to get the
                    // system's text for that code. Otherwise the inner exception's message is
                    // used. Username is {0}, a line break is {1} and the chosen detail is {2}.
                    message = ex.Win32ErrorCode != null
                                  ? String.Format(StringResources.ImpersonationExceptionMessage, ex.Username,
                                                  Environment.NewLine,
                                                  new Win32Exception(ex.Win32ErrorCode.Value).Message)
                                  : String.Format(StringResources.ImpersonationExceptionMessage, ex.Username,
                                                  Environment.NewLine, ex.InnerException.Message);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidCalcFieldValueException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // {0} is the value that could not be used and {1} the field type it was meant
                    // for.
                    message = String.Format(StringResources.InvalidCalcFieldValueMessage, ex.FieldValue, ex.FieldType);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NavRecordIDFieldTypeNotSupportedException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // Only the FieldType is reported, as {0}.
                    message = String.Format(StringResources.NavRecordIDFieldTypeNotSupportedMessage, ex.FieldType);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidSettingTypeException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // Formatting happens in two stages. The setting's type string first fills the
                    // invalid-type template, then that text becomes {2} of the corrupt-settings
                    // template, with the file Path as {0} and a line break as {1}.
                    message = String.Format(StringResources.InvalidSettingTypeMessage, ex.TypeString);
                    message = String.Format(StringResources.CorruptSettingsFileMessage, ex.Path, Environment.NewLine, message);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(CorruptSettingsFileException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // Prefers the inner exception's message as the detail and uses this
                    // exception's own Message only when there is no inner exception. The Path and
                    // line break are placed the same way in both branches.
                    message = ex.InnerException != null ?
                            String.Format(StringResources.CorruptSettingsFileMessage, ex.Path, Environment.NewLine, ex.InnerException.Message) :
                            String.Format(StringResources.CorruptSettingsFileMessage, ex.Path, Environment.NewLine, ex.Message);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(CorruptSettingsFileBackedUpAndReplacedException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // Both file paths are shown: {0} is the settings file and {1} where its
                    // damaged copy was backed up.
                    message = String.Format(StringResources.CorruptSettingsFileBackedUpMessage, ex.Path, ex.BackedUpFilePath);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidSettingValueException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The same two-stage wrapping as the invalid-type case: the value as {0} and
                    // the setting name as {1} are formatted first, then placed inside the
                    // corrupt-settings template with the Path.
                    message = String.Format(StringResources.InvalidSettingValueMessage, ex.SettingValue, ex.SettingName);
                    message = String.Format(StringResources.CorruptSettingsFileMessage, ex.Path, Environment.NewLine, message);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidAppDatabaseLinkTableException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = String.Format(StringResources.InvalidAppDatabaseLinkTableMessage, ex.Table);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(RemoteDataServiceEndpointNotFoundException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The EndpointAddress that could not be reached becomes {0}.
                    message = String.Format(StringResources.RemoteDataServiceEndpointNotFoundMessage, ex.EndpointAddress);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(CorruptJetActivationTokenException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The text is fixed, and the exception's data is not used.
                    message = StringResources.CorruptJetActivationTokenMessage;
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(ActivationFailedException ex, out string message)
            {
                message = string.Empty;
                // The activation detail comes from the inner exception, so without one this
                // overload returns false and later checks get a chance.
                if (ex != null && ex.InnerException != null)
                {
                    message = String.Format(StringResources.ActivationFailedMessage, Environment.NewLine,
                        ex.InnerException.Message);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(ExceptionInfoDeserializationException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // {0} is the TypeName carried by the exception, {1} a line break and {2} its
                    // Message.
                    message = String.Format(StringResources.SerializedExceptionMessage, ex.TypeName, Environment.NewLine, ex.Message);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidWebClientDrilldownCultureException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The Culture value the drilldown could not use becomes {0}.
                    message = String.Format(StringResources.InvalidWebClientDrilldownCultureMessage, ex.Culture);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(RemoteDataServiceCertificateValidationException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // Delegates to the private certificate builder and returns true even when that
                    // builder yields an empty string.
                    message = GetCertificateErrorMessage(ex.SslPolicyErrors, ex.Certificate, ex.ChainStatus);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NimbusCircularReferenceException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The CellAddress of the circular reference becomes {0}. The cell calculation
                    // case below reports its address the same way.
                    message = String.Format(StringResources.NimbusCircularReferenceMessage, ex.CellAddress);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(ExceptionSerializationException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // {0} is the OriginalExceptionType, {1} a line break and {2} this exception's
                    // Message.
                    message = String.Format(StringResources.ExceptionSerializationExceptionMessage, ex.OriginalExceptionType, Environment.NewLine, ex.Message);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidDataSourceException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The DataSourceName becomes {0}. The GL support case further down uses the
                    // same property.
                    message = String.Format(StringResources.InvalidDataSourceMessage, ex.DataSourceName);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidDateException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The raw DateString that failed to parse is shown as {0}.
                    message = String.Format(StringResources.InvalidDateMessage, ex.DateString);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidPeriodTypeException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = String.Format(StringResources.InvalidPeriodType, ex.PeriodType);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(ReportRunFailedException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The text is fixed, and nothing from the exception is included.
                    message = StringResources.NimbusErrorRunningReportMessage;
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidArrayArgumentException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The exception's Message is placed inside the array-argument template as {0}.
                    message = String.Format(StringResources.InvalidArrayArgumentMessage, ex.Message);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidWhatArgumentException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // An empty Message selects the missing-argument text. Any other Message is
                    // shown inside the invalid-argument template.
                    var whatError = ex.Message;
                    message = String.IsNullOrEmpty(whatError) ? StringResources.MissingWhatMessage : String.Format(StringResources.InvalidWhatMessage, whatError);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(DataSourceDoesNotSupportGpGLException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = String.Format(StringResources.DataSourceDoesNotSupportGpGLMessage, ex.DataSourceName);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(ExpressDoesNotSupportFormulaFieldsException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // {0} is the FileName and {1} the literal "BelroTia". The link-equals case
                    // below fills its template the same way.
                    message = String.Format(StringResources.FormulaFieldCannotBeOpenedInExpressMessageV2, ex.FileName, "BelroTia");
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(ExpressDoesNotSupportLinkEqualsException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = String.Format(StringResources.LinkFieldCannotBeOpenedInExpressMessageV2, ex.FileName, "BelroTia");
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidSqlEqualsKeywordException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The Keyword that was rejected becomes {0}.
                    message = String.Format(StringResources.InvalidSqlEqualsKeywordMessage, ex.Keyword);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(InvalidSqlEqualsFilterFieldFormatException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The FilterField whose format was rejected becomes {0}.
                    message = String.Format(StringResources.InvalidSqlEqualsFilterFieldFormatMessage, ex.FilterField);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(NimbusCellCalculationException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    message = String.Format(StringResources.NimbusCalculationErrorMessage, ex.CellAddress);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(UnsupportedReportUploadFileTypeException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // {0} is the FileExtension of the upload and {1} a literal name.
                    message = String.Format(StringResources.UnsupportedReportUploadFileTypeMessageV1, ex.FileExtension, "Jet Hub");
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(ExpiredJetFinancialsFeatureException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The Feature that expired is shown as {0}.
                    message = String.Format(StringResources.ExpiredJetFinancialsFeatureMessage, ex.Feature);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(ReportOptionLookupFailedException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    var failureReason = ex.CellComment;
                    // A null, empty or whitespace CellComment removes the ": {0}" tail from the
                    // resource and ends the sentence with a period; "Lookup failed: {0}" would
                    // become "Lookup failed.". The Replace only has this effect when the resource
                    // contains exactly ": {0}". Otherwise the comment fills {0}.
                    message = String.IsNullOrWhiteSpace(failureReason) ?
                        StringResources.ReportOptionLookupFailedMessage.Replace(": " + "{0}", ".") :
                        String.Format(StringResources.ReportOptionLookupFailedMessage, failureReason);
                    return true;
                }
                return false;
            }

            public static bool TryGetMessage(ReportOptionLookupInvalidFormulaException ex, out string message)
            {
                message = string.Empty;
                if (ex != null)
                {
                    // The OriginalFormula text is shown as {0}, so the user sees the formula that
                    // could not be used.
                    message = String.Format(StringResources.ReportOptionLookupInvalidFormulaMessage, ex.OriginalFormula);
                    return true;
                }
                return false;
            }
        }

        #endregion
    }
}
