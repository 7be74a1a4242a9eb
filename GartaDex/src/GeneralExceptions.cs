/*
 * Defines the serializable exception types for query syntax, cell calculation, report options,
 * file upload, login and token failures, all derived from BelroTiaException. Types that carry
 * context keep it in the inherited Exception.Data dictionary under a private constant key and read
 * it back through a property that casts the entry to string. System.Exception serializes Data, so
 * the protected (SerializationInfo, StreamingContext) constructors only forward to the base and
 * the values survive a round trip. Constructors that take only an inner exception pass null as the
 * first base argument.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidSqlEqualsSyntaxException : BelroTiaException
    {
        public InvalidSqlEqualsSyntaxException()
        {
        }

        public InvalidSqlEqualsSyntaxException(Exception inner) : base(null, inner)
        {
        }

        protected InvalidSqlEqualsSyntaxException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class InvalidSqlEqualsKeywordException : BelroTiaException
    {
        /// <summary>
        /// Key of the Data entry that backs Keyword; the class has no field of its own, so the
        /// value exists only in Data.
        /// </summary>
        const string KeywordKey = "Keyword";

        public string Keyword => (string)Data[KeywordKey];

        public InvalidSqlEqualsKeywordException(string keyword) : this(keyword, null)
        {
        }

        /// <summary>
        /// The keyword goes both to the base constructor as its first argument and into Data, so it
        /// can be read through the Keyword property as well.
        /// </summary>
        public InvalidSqlEqualsKeywordException(string keyword, Exception inner) : base(keyword, inner)
        {
            Data[KeywordKey] = keyword;
        }

        protected InvalidSqlEqualsKeywordException(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }


    }

    [Serializable]
    internal class InvalidSqlEqualsSortBySumException : BelroTiaException
    {
        public InvalidSqlEqualsSortBySumException()
        {
        }

        public InvalidSqlEqualsSortBySumException(Exception inner) : base(null, inner)
        {
        }

        protected InvalidSqlEqualsSortBySumException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class InvalidSqlEqualsSortTagException : BelroTiaException
    {
        public InvalidSqlEqualsSortTagException()
        {
        }

        public InvalidSqlEqualsSortTagException(Exception inner) : base(null, inner)
        {
        }

        protected InvalidSqlEqualsSortTagException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class InvalidSqlEqualsFilterFieldFormatException : BelroTiaException
    {
        const string FilterFieldKey = "FilterField";

        public string FilterField => (string)Data[FilterFieldKey];

        /// <summary>
        /// Chains to the two-argument constructor with a null inner exception, so the field name is
        /// stored in Data on both paths.
        /// </summary>
        public InvalidSqlEqualsFilterFieldFormatException(string filterField) : this(filterField, null)
        {
        }

        public InvalidSqlEqualsFilterFieldFormatException(string filterField, Exception inner) : base(filterField, inner)
        {
            Data[FilterFieldKey] = filterField;
        }

        protected InvalidSqlEqualsFilterFieldFormatException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class NimbusCellCalculationException : BelroTiaException
    {
        /// <summary>
        /// Data key for the cell address; because it is a Data entry rather than a field, the
        /// address is carried along when the exception is serialized.
        /// </summary>
        private const string CellAddressKey = "CellAddress";

        /// <summary>
        /// The setter writes straight into Data, so code that catches the exception can fill in or
        /// replace the address after construction.
        /// </summary>
        public string CellAddress
        {
            get => (string)Data[CellAddressKey];
            set => Data[CellAddressKey] = value;
        }

        public NimbusCellCalculationException(string cellAddress) : this(cellAddress, null)
        {
        }

        public NimbusCellCalculationException(string cellAddress, Exception inner) : base(cellAddress, inner)
        {
            Data[CellAddressKey] = cellAddress;
        }

        protected NimbusCellCalculationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class ReportFatalErrorException : BelroTiaException
    {
        const string ConsoleReadsKey = "ConsoleReads";

        /// <summary>
        /// Only the (consoleReads, inner) constructor sets this value; on the other paths the
        /// getter reads back null, since Exception.Data returns null for a missing key.
        /// </summary>
        public string ConsoleReads
        {
            get => (string)Data[ConsoleReadsKey];
            set => Data[ConsoleReadsKey] = value;
        }

        public ReportFatalErrorException()
        {
        }

        public ReportFatalErrorException(string consoleReads, Exception inner) : base(null, inner)
        {
            ConsoleReads = consoleReads;
        }

        public ReportFatalErrorException(Exception inner) : base(null, inner)
        {
        }

        protected ReportFatalErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class UnsupportedReportUploadFileTypeException : BelroTiaException
    {
        private const string FileExtensionKey = "FileExtension";
        private const string HelpLinkKey = "HelpLink";

        public string FileExtension => (string)Data[FileExtensionKey];

        /// <summary>
        /// Overrides the inherited HelpLink so that the link is kept in Data next to the file
        /// extension rather than in the base property.
        /// </summary>
        public override string HelpLink
        {
            get => (string)Data[HelpLinkKey];
            set => Data[HelpLinkKey] = value;
        }


        public UnsupportedReportUploadFileTypeException(string fileExtension) : this(fileExtension, null)
        {
        }

        public UnsupportedReportUploadFileTypeException(string fileExtension, Exception inner)
            : base(fileExtension, inner)
        {
            Data[FileExtensionKey] = fileExtension;
            // The comparison ignores case through ToLower: ".XLSM" becomes ".xlsm" and gets the
            // help link, while "xlsm" without a dot or ".xls" gets none; a null extension yields
            // null from ?. and leaves HelpLink unset.
            if (fileExtension?.ToLower() == ".xlsm")
            {
                HelpLink = "https://docs.example/macro-support";
            }
        }

        protected UnsupportedReportUploadFileTypeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    internal class MissingFileNameException : BelroTiaException
    {
        public MissingFileNameException()
        {
        }

        public MissingFileNameException(string message) : base(message)
        {
        }

        public MissingFileNameException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MissingFileNameException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class FileAlreadyExistsException : BelroTiaException
    {
        public FileAlreadyExistsException()
        {
        }

        protected FileAlreadyExistsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class ExpiredJetFinancialsFeatureException : BelroTiaException
    {
        const string FeatureKey = "Feature";

        public string Feature => (string)Data[FeatureKey];

        public ExpiredJetFinancialsFeatureException(string feature) : this(feature, null)
        {
        }

        /// <summary>
        /// Unlike the keyword and filter-field types, null goes to the base as the first argument
        /// and the feature name is kept only in Data.
        /// </summary>
        public ExpiredJetFinancialsFeatureException(string feature, Exception inner) : base(null, inner)
        {
            Data[FeatureKey] = feature;
        }

        protected ExpiredJetFinancialsFeatureException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class ReportOptionLookupNotDefinedException : BelroTiaException
    {
        public ReportOptionLookupNotDefinedException()
        {
        }

        protected ReportOptionLookupNotDefinedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class ReportOptionLookupFailedException : BelroTiaException
    {
        const string CellCommentKey = "CellComment";
        public string CellComment
        {
            get => (string)Data[CellCommentKey];
            set => Data[CellCommentKey] = value;
        }

        /// <summary>
        /// Calls the parameterless base constructor implicitly; the comment text reaches callers
        /// only through CellComment and the Data entry behind it.
        /// </summary>
        public ReportOptionLookupFailedException(string cellComment)
        {
            CellComment = cellComment;
        }

        protected ReportOptionLookupFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class ReportOptionLookupInvalidFormulaException : BelroTiaException
    {
        const string OriginalFormulaKey = "OriginalFormula";
        public string OriginalFormula
        {
            get => (string)Data[OriginalFormulaKey];
            set => Data[OriginalFormulaKey] = value;
        }

        /// <summary>
        /// The formula text is stored only in Data through the OriginalFormula setter; the base is
        /// built without arguments.
        /// </summary>
        public ReportOptionLookupInvalidFormulaException(string originalFormula)
        {
            OriginalFormula = originalFormula;
        }

        protected ReportOptionLookupInvalidFormulaException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class InvalidLoginException : BelroTiaException
    {
        /// <summary>
        /// A login failure is built either from a message or from an inner exception with a null
        /// first base argument, never from both.
        /// </summary>
        public InvalidLoginException(string message) : base(message)
        {
        }

        public InvalidLoginException(Exception inner) : base(null, inner)
        {
        }

        protected InvalidLoginException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class RemoteDataServiceVersionIncompatibleException : BelroTiaException
    {
        public RemoteDataServiceVersionIncompatibleException()
        {
        }

        protected RemoteDataServiceVersionIncompatibleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class MissingIdentityServerRefreshTokenException : BelroTiaException
    {
        public MissingIdentityServerRefreshTokenException()
        {
        }

        public MissingIdentityServerRefreshTokenException(string message) : base(message)
        {
        }

        protected MissingIdentityServerRefreshTokenException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class InvalidAccessTokenException : BelroTiaException
    {
        public InvalidAccessTokenException()
        {
        }

        /// <summary>
        /// The only constructor here that takes both a message and an inner exception, passing both
        /// unchanged to the base.
        /// </summary>
        public InvalidAccessTokenException(string message, Exception inner) : base(message, inner)
        {
        }

        protected InvalidAccessTokenException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class UserCredentialsNotFoundException : BelroTiaException
    {
        public UserCredentialsNotFoundException(string message) : base(message)
        {
        }

        protected UserCredentialsNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class InvalidCredentialsException : BelroTiaException
    {
        public InvalidCredentialsException(string message) : base(message)
        {
        }

        protected InvalidCredentialsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class BCBinaryQueriesNotSupportedException : BelroTiaException
    {
        public BCBinaryQueriesNotSupportedException()
        {
        }

        /// <summary>
        /// Wraps an inner exception with a null first base argument, following the same pattern as
        /// the other inner-only constructors.
        /// </summary>
        public BCBinaryQueriesNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected BCBinaryQueriesNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
