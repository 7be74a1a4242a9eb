/*
 * Exception for an unsupported feature. The caller's message goes to the base, while a one-byte
 * error code, an optional context string and a help link are kept in Data and exposed through
 * properties. HelpLink is overridden to read and write that Data entry, so the constructor's value
 * and any later assignment share one slot. The nested ErrorCode enum lists the reasons, numbered 0
 * to 27 with no gaps.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class NimbusNotSupportedException : BelroTiaException
    {
        private const string UnsupportedFeatureErrorCodeKey = "UnsupportedFeatureErrorCode";
        private const string AdditionalContextKey = "AdditionalContext";
        private const string HelpLinkKey = "HelpLink";

        /// <summary>
        /// Unboxes the stored enum value; both public constructors set this entry, so it is present
        /// on any instance they build.
        /// </summary>
        public ErrorCode UnsupportedFeatureErrorCode => (ErrorCode)this.Data[UnsupportedFeatureErrorCodeKey];
        public string AdditionalContext => (string)this.Data[AdditionalContextKey];
        public override string HelpLink
        {
            // Reads from Data instead of the base property, so the link is stored alongside the
            // other details.
            get => (string)this.Data[HelpLinkKey];
            set => this.Data[HelpLinkKey] = value;
        }

        public NimbusNotSupportedException( string message, ErrorCode errorCode, string additionalContext = null )
            : this( message, null, errorCode, additionalContext )
        {
        }

        public NimbusNotSupportedException( string message, Exception inner, ErrorCode errorCode, string additionalContext = null )
            : base( message, inner )
        {
            this.Data[UnsupportedFeatureErrorCodeKey] = errorCode;
            // A null context becomes an empty string, so AdditionalContext returns non-null text
            // for instances built here.
            this.Data[AdditionalContextKey] = additionalContext ?? string.Empty;
            // Every instance from these constructors starts with the same fixed help link; callers
            // can replace it afterwards through the setter.
            this.HelpLink = "https://help.vendor.example/web-portal-feature-support";
        }

        protected NimbusNotSupportedException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }

        /// <summary>
        /// Backed by byte, so every value must fit in 0 to 255; NoError is 0, the enum's default
        /// value.
        /// </summary>
        public enum ErrorCode : byte
        {
            NoError = 0,
            UnexpectedError = 1,
            NimbusRowReplicatorInColumnReplicatorRegionNotSupported = 2,
            NimbusTableInReplicatorRegionNotSupported = 3,
            WorkbookContainsExternalLink = 4,
            NimbusStoredViewerDataNotSupported = 5,
            NLPictureWithoutTableError = 6,
            ExcelFunctionInvalidForJetFunctionPrecedence = 7,
            NonDashboardsSheetNpSlicerReference = 8,

            NimbusExcelFunctionNotSupported = 9,
            NimbusFunctionNotSupported = 10,
            NimbusFiltersEqualsToReplicatorNotSupported = 11,
            NimbusNonConstantWhereArgument = 12,
            NimbusNonConstantWhatArgument = 13,
            NimbusNonConstantLinkTableArgument = 14,
            NimbusNonConstantLinkFieldArgument = 15,
            NimbusNonConstantLinkEqualsArgument = 16,
            NimbusNonConstantFilterFieldArgument = 17,
            NimbusNonConstantFormulaArgument = 18,
            NonConstantDataSourceArgument = 19,
            NonConstantViewArgument = 20,
            NimbusNpTooFiewArguments = 21,
            NimbusNlTooFewArguments = 22,
            InvalidCompanyArrayFilter = 23,
            NimbusNPInvalidWhatArgument = 24,
            NimbusNPEvalFormulaMustBeStatic = 25,
            NimbusArgumentConversionError = 26,
            NimbusNonConstantUseLocalFormulasNotSupported = 27,
        }
    }
}
