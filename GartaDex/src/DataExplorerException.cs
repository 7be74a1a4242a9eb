/*
 * Defines the exceptions the program raises for cube, navigation, license, web-service,
 * permission, impersonation and timeout failures. Each type derives from BelroTiaException and is
 * marked serializable. Most types pass no message to the base. Instead, each constructor writes
 * its details into the inherited Data dictionary under private string keys, and typed read-only
 * properties cast those entries back. Shorter constructors chain to the longest one with a null
 * inner exception, so each key is written in one place. Every type also has a protected
 * serialization constructor that adds no state of its own, so all exposed details must come back
 * through Data.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    /// <summary>
    /// Reports a duplicate key inside a cube level. The level name and the offending value are kept
    /// as separate Data entries rather than folded into a message, so a handler can word its own
    /// text from them.
    /// </summary>
    [SerializableAttribute]
    internal class CubeLevelDuplicateKeyException : BelroTiaException
    {
        /// <summary>
        /// Casts the entry back to string. Both public constructors write this key, so for any
        /// instance built here the cast sees the string that was passed in.
        /// </summary>
        public string Level { get { return (string)Data[LevelKey]!; } }

        public string Value { get { return (string)Data[ValueKey]!; } }

        /// <summary>
        /// The key strings are private, so outside code reaches these values only through the Level
        /// and Value properties, not by indexing Data directly.
        /// </summary>
        private const String LevelKey = "Level";

        private const String ValueKey = "Value";

        /// <summary>
        /// Forwards with a null inner exception, so the two Data writes happen only in the
        /// three-argument constructor.
        /// </summary>
        public CubeLevelDuplicateKeyException(string level, string value)
            : this(level, value, null! /* inner */)
        {
        }

        /// <summary>
        /// Passes a null message to the base. The level and value written below are the only
        /// details this exception adds.
        /// </summary>
        public CubeLevelDuplicateKeyException(string level, string value, Exception inner)
            : base(null! /* msg */, inner)
        {
            // These writes run after the base constructor returns, so Data already exists. Writing
            // the same key again would replace the earlier value rather than add a second one.
            Data[LevelKey] = level;
            Data[ValueKey] = value;
        }


        /// <summary>
        /// Declares no fields of its own, so Level and Value on a deserialized instance are only as
        /// good as the Data the base restores.
        /// </summary>
        protected CubeLevelDuplicateKeyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Signals that a calculated measure cannot be used here. It carries nothing beyond an optional
    /// inner exception, so handlers tell it apart by type alone.
    /// </summary>
    [SerializableAttribute]
    internal class CalculatedMeasureNotSupportedException : BelroTiaException
    {
        /// <summary>
        /// Uses the parameterless base constructor, while the overload below explicitly passes a
        /// null message along with the inner exception.
        /// </summary>
        public CalculatedMeasureNotSupportedException() : base()
        {
        }

        public CalculatedMeasureNotSupportedException(Exception inner)
            : base(null! /* msg */, inner)
        {
        }

        protected CalculatedMeasureNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }

    /// <summary>
    /// Has the same shape as CalculatedMeasureNotSupportedException: no Data entries, only an
    /// optional inner exception, raised for a measure that cannot be used.
    /// </summary>
    [SerializableAttribute]
    internal class MeasureNotSupportedException : BelroTiaException
    {
        public MeasureNotSupportedException() : base()
        {
        }

        public MeasureNotSupportedException(Exception inner)
            : base(null! /* msg */, inner)
        {
        }

        protected MeasureNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }


    /// <summary>
    /// Raised where a cube dimension is required but absent. No details are stored, so the
    /// exception type is the whole signal.
    /// </summary>
    [SerializableAttribute]
    internal class CubeDimensionRequiredException : BelroTiaException
    {
        public CubeDimensionRequiredException() : base()
        {
        }

        public CubeDimensionRequiredException(Exception inner)
            : base(null! /* msg */, inner)
        {
        }

        protected CubeDimensionRequiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }

    /// <summary>
    /// Reports that sorting on one dimension conflicts with another dimension. Both dimension names
    /// go into Data as plain strings.
    /// </summary>
    [SerializableAttribute]
    internal class CubeDimensionSortNotSupportedException : BelroTiaException
    {
        public string SortDimension { get { return (string)Data[SortDimensionKey]!; } }

        public string ConflictingDimension { get { return (string)Data[ConflictingDimensionKey]!; } }

        /// <summary>
        /// The key strings are "Level" and "Value", the same text CubeLevelDuplicateKeyException
        /// uses. Code that reads Data by raw key therefore has to check the exception type to know
        /// which meaning applies.
        /// </summary>
        private const String SortDimensionKey = "Level";

        private const String ConflictingDimensionKey = "Value";

        /// <summary>
        /// Forwards with a null inner exception, so only the three-argument constructor writes the
        /// two keys.
        /// </summary>
        public CubeDimensionSortNotSupportedException(string sortDimension, string conflictingDimension)
            : this(sortDimension, conflictingDimension, null! /* inner */)
        {
        }

        public CubeDimensionSortNotSupportedException(string sortDimension, string conflictingDimension, Exception inner)
            : base(null! /* msg */, inner)
        {
            // The first argument becomes SortDimension and the second ConflictingDimension. Both
            // are strings, so swapping them at a call site compiles but swaps what the two
            // properties report.
            Data[SortDimensionKey] = sortDimension;
            Data[ConflictingDimensionKey] = conflictingDimension;
        }


        protected CubeDimensionSortNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Unlike most types here, carries a caller-supplied message together with a numeric module and
    /// code pair stored in Data.
    /// </summary>
    [SerializableAttribute]
    internal class JetFrontException : BelroTiaException
    {
        /// <summary>
        /// Private key for the module number. Module reads its value back as an int.
        /// </summary>
        private const String ModuleKey = "Module";

        private const String CodeKey = "Code";

        /// <summary>
        /// Unboxes the stored value as int. The only public constructor always writes both keys, so
        /// the unboxing finds the int that was passed in.
        /// </summary>
        public int Module { get { return (int)Data[ModuleKey]!; } }

        public int Code { get { return (int)Data[CodeKey]!; } }

        /// <param name="module">Unique module identifier</param>

        /// <param name="code">Module specific message code</param>

        public JetFrontException(int module, int code, string message)
            : base(message, null! /* inner */)
        {
            // Module and code are boxed into Data. For example, module 3 and code 17 read back as
            // Module 3 and Code 17. The inner exception is always null for this type.
            Data[ModuleKey] = module;
            Data[CodeKey] = code;
        }


        /// <summary>
        /// Adds no fields, so Module and Code after deserialization depend on the base restoring
        /// Data with both entries.
        /// </summary>
        protected JetFrontException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }


    /// <summary>
    /// Reports a license that could not be found. The directory that was searched is optional.
    /// </summary>
    [SerializableAttribute]
    internal class NavLicenseNotFoundException : BelroTiaException
    {
        /// <summary>
        /// Only the constructors that take a directory write DirectoryKey. After the parameterless
        /// constructor, no entry exists, so callers using that path should not rely on Directory.
        /// </summary>
        public string Directory { get { return (string)Data[DirectoryKey]!; } }

        private const string DirectoryKey = "Directory";

        /// <summary>
        /// Calls the parameterless base constructor and writes no Data entry.
        /// </summary>
        public NavLicenseNotFoundException()
        {
        }

        /// <summary>
        /// Forwards with a null inner exception, so the directory is written only in the
        /// two-argument constructor.
        /// </summary>
        public NavLicenseNotFoundException(string directory)
            : this(directory, null! /* inner */)
        {
        }

        public NavLicenseNotFoundException(string directory, Exception inner)
            : base(null! /* msg */, inner)
        {
            Data[DirectoryKey] = directory;
        }

        protected NavLicenseNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Signals an expired license. The parameterless constructor chains through this(null) into
    /// base(null, null), so every instance is built by the same base constructor.
    /// </summary>
    [SerializableAttribute]
    internal class NavLicenseExpiredException : BelroTiaException
    {
        public NavLicenseExpiredException() : this(null! /* inner */)
        {

        }

        public NavLicenseExpiredException(Exception inner) : base(null! /* msg */, inner)
        {
        }

        protected NavLicenseExpiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Same pattern as NavLicenseExpiredException: no details, and the parameterless constructor
    /// forwards a null inner exception.
    /// </summary>
    [SerializableAttribute]
    internal class NavLicenseCFrontNotFoundException : BelroTiaException
    {
        public NavLicenseCFrontNotFoundException() : this(null! /* inner */)
        {

        }

        public NavLicenseCFrontNotFoundException(Exception inner) : base(null! /* msg */, inner)
        {
        }

        protected NavLicenseCFrontNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }


    /// <summary>
    /// Signals a failed database conversion. It carries only an optional inner exception.
    /// </summary>
    [SerializableAttribute]
    internal class NavDatabaseConversionException : BelroTiaException
    {
        public NavDatabaseConversionException() : this(null! /* inner */)
        {

        }

        public NavDatabaseConversionException(Exception inner) : base(null! /* msg */, inner)
        {
        }

        protected NavDatabaseConversionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Signals that a local database is already in use. The parameterless constructor routes
    /// through the inner-exception overload with null.
    /// </summary>
    [SerializableAttribute]
    internal class NavLocalDatabaseInUseException : BelroTiaException
    {
        public NavLocalDatabaseInUseException() : this(null! /* inner */)
        {

        }

        public NavLocalDatabaseInUseException(Exception inner) : base(null! /* msg */, inner)
        {
        }

        protected NavLocalDatabaseInUseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }


    /// <summary>
    /// Signals a failed login. Credentials and reasons are not stored, so only the type and any
    /// inner exception reach the handler.
    /// </summary>
    [SerializableAttribute]
    internal class NavLoginFailedException : BelroTiaException
    {
        public NavLoginFailedException() : this(null! /* inner */)
        {

        }

        public NavLoginFailedException(Exception inner) : base(null! /* msg */, inner)
        {
        }

        protected NavLoginFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Signals an unsupported client version. No version text is recorded on this type.
    /// </summary>
    [SerializableAttribute]
    internal class NavClientVersionUnsupportedException : BelroTiaException
    {
        public NavClientVersionUnsupportedException() : this(null! /* inner */)
        {

        }

        public NavClientVersionUnsupportedException(Exception inner) : base(null! /* msg */, inner)
        {
        }

        protected NavClientVersionUnsupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Separate from NavClientVersionUnsupportedException, so handlers can react differently to an
    /// incompatible version. Neither type stores the version itself.
    /// </summary>
    [SerializableAttribute]
    internal class NavClientVersionIncompatibleException : BelroTiaException
    {
        public NavClientVersionIncompatibleException() : this(null! /* inner */)
        {

        }

        public NavClientVersionIncompatibleException(Exception inner) : base(null! /* msg */, inner)
        {
        }

        protected NavClientVersionIncompatibleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Signals an incompatible data source. It carries only an optional inner exception.
    /// </summary>
    [SerializableAttribute]
    internal class Nav2013DataSourceIncompatibleException : BelroTiaException
    {
        public Nav2013DataSourceIncompatibleException() : this(null! /* inner */)
        {

        }

        public Nav2013DataSourceIncompatibleException(Exception inner) : base(null! /* msg */, inner)
        {
        }

        protected Nav2013DataSourceIncompatibleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Signals an incompatible data source of this kind. Its construction pattern is the same as
    /// Nav2013DataSourceIncompatibleException.
    /// </summary>
    [SerializableAttribute]
    internal class BusinessCentralDataSourceIncompatibleException : BelroTiaException
    {
        public BusinessCentralDataSourceIncompatibleException() : this(null! /* inner */)
        {

        }

        public BusinessCentralDataSourceIncompatibleException(Exception inner) : base(null! /* msg */, inner)
        {
        }

        protected BusinessCentralDataSourceIncompatibleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reports a client executable that could not be found. Both the executable name and the
    /// directory are kept in Data.
    /// </summary>
    [SerializableAttribute]
    internal class NavClientNotFoundException : BelroTiaException
    {
        public string ExeName { get { return (string)Data[ExeNameKey]!; } }

        public string Directory { get { return (string)Data[DirectoryKey]!; } }

        private const string ExeNameKey = "ExeName";

        private const string DirectoryKey = "Directory";

        /// <summary>
        /// Forwards with a null inner exception, so the two keys are written in one place.
        /// </summary>
        public NavClientNotFoundException(string exeName, string directory)
            : this(exeName, directory, null! /* innerException */)
        {
        }

        public NavClientNotFoundException(string exeName, string directory, Exception inner)
            : base(null! /* msg */, inner)
        {
            // ExeName and Directory are written together. Every public constructor of this type
            // supplies both, so neither property is ever read from a missing entry on an instance
            // built here.
            Data[ExeNameKey] = exeName;
            Data[DirectoryKey] = directory;
        }

        protected NavClientNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Signals an invalid drilldown. It carries only an optional inner exception.
    /// </summary>
    [SerializableAttribute]
    internal class NavDrilldownInvalidException : BelroTiaException
    {
        public NavDrilldownInvalidException()
            : this(null! /* inner */)
        {
        }

        public NavDrilldownInvalidException(Exception inner)
            : base(null! /* msg */, inner)
        {
        }

        protected NavDrilldownInvalidException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }


    /// <summary>
    /// Carries the caller's message as its text and stores nothing in Data.
    /// </summary>
    [SerializableAttribute]
    internal class NavObjectsLoadException : BelroTiaException
    {
        /// <summary>
        /// Forwards with a null inner exception. The message passes to the base unchanged.
        /// </summary>
        public NavObjectsLoadException(string message)
            : this(message, null! /* inner */)
        {
        }

        public NavObjectsLoadException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected NavObjectsLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Wraps a failure while loading advanced dimensions and reuses the inner exception's message
    /// as its own.
    /// </summary>
    [SerializableAttribute]
    internal class AdvancedDimensionsLoadException : BelroTiaException
    {
        /// <summary>
        /// Reads inner.Message while building the base call, so inner must not be null. A null
        /// argument fails before the base constructor runs.
        /// </summary>
        public AdvancedDimensionsLoadException(Exception inner)
            : base(inner.Message, inner)
        {
        }

        protected AdvancedDimensionsLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Wraps a mapping failure for one business object. It copies the inner exception's message and
    /// records which object failed.
    /// </summary>
    [SerializableAttribute]
    internal class NavigatorBusinessObjectMappingInvalidException : BelroTiaException
    {
        public string BusinessObject { get { return (string)Data[BusinessObjectKey]!; } }

        private const string BusinessObjectKey = "BusinessObject";

        /// <summary>
        /// inner must be non-null because its Message is read in the base call. The business object
        /// name is written only after that succeeds.
        /// </summary>
        public NavigatorBusinessObjectMappingInvalidException(string businessObject, Exception inner)
            : base(inner.Message, inner)
        {
            Data[BusinessObjectKey] = businessObject;
        }

        protected NavigatorBusinessObjectMappingInvalidException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Wraps a failure while loading user access rules. It copies the inner exception's message, so
    /// inner must not be null.
    /// </summary>
    [SerializableAttribute]
    internal class NavigatorUserAccessRulesLoadException : BelroTiaException
    {
        public NavigatorUserAccessRulesLoadException(Exception inner)
            : base(inner.Message, inner)
        {
        }

        protected NavigatorUserAccessRulesLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }


    /// <summary>
    /// Reports a version mismatch. It stores the found version and the compatible version as
    /// strings, with no parsing or comparison here.
    /// </summary>
    [SerializableAttribute]
    internal class NavCodeunitIncompatibleException : BelroTiaException
    {
        public string Version { get { return (string)Data[VersionKey]!; } }

        public string CompatibleVersion { get { return (string)Data[CompatibleVersionKey]!; } }


        private const string VersionKey = "Version";

        private const string CompatibleVersionKey = "CompatibleVersion";

        /// <summary>
        /// Writes neither key. Version and CompatibleVersion should therefore only be read when the
        /// exception came from one of the other constructors.
        /// </summary>
        public NavCodeunitIncompatibleException() : base()
        {
        }

        /// <summary>
        /// Forwards with a null inner exception, so both keys are written only in the
        /// three-argument constructor.
        /// </summary>
        public NavCodeunitIncompatibleException(string version, string compatibleVersion)
            : this(version, compatibleVersion, null! /* inner */)
        {
        }

        public NavCodeunitIncompatibleException(string version, string compatibleVersion, Exception inner)
            : base(null! /* msg */, inner)
        {
            // Values are stored exactly as given. Any comparison that led to this exception
            // happened before it was constructed.
            Data[VersionKey] = version;
            Data[CompatibleVersionKey] = compatibleVersion;
        }


        protected NavCodeunitIncompatibleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }

    /// <summary>
    /// Variant for a revision mismatch. It records the compatible version and compatible revision,
    /// but not the version that was found.
    /// </summary>
    [SerializableAttribute]
    internal class NavCodeunitIncompatibleRevisionException : BelroTiaException
    {
        public string CompatibleVersion { get { return (string)Data[CompatibleVersionKey]!; } }

        public string CompatibleRevision { get { return (string)Data[CompatibleRevisionKey]!; } }



        private const string CompatibleVersionKey = "CompatibleVersion";

        private const string CompatibleRevisionKey = "CompatibleRevision";

        /// <summary>
        /// Leaves both keys unwritten, just like the parameterless constructor of
        /// NavCodeunitIncompatibleException.
        /// </summary>
        public NavCodeunitIncompatibleRevisionException() : base()
        {
        }

        public NavCodeunitIncompatibleRevisionException(string compatibleVersion, string compatibleRevision)
            : this(compatibleVersion, compatibleRevision, null! /* inner */)
        {
        }

        public NavCodeunitIncompatibleRevisionException(string compatibleVersion, string compatibleRevision, Exception inner)
            : base(null! /* msg */, inner)
        {
            // Both keys are written together, so an instance from either argument-taking
            // constructor answers both properties.
            Data[CompatibleVersionKey] = compatibleVersion;
            Data[CompatibleRevisionKey] = compatibleRevision;
        }


        protected NavCodeunitIncompatibleRevisionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }


    /// <summary>
    /// Signals that this data source was pointed at the wrong kind of server. It carries only an
    /// optional inner exception.
    /// </summary>
    [SerializableAttribute]
    internal class BusinessCentralDataSourceConnectingToNavException : BelroTiaException
    {
        public BusinessCentralDataSourceConnectingToNavException() : base()
        {
        }

        public BusinessCentralDataSourceConnectingToNavException(Exception inner)
            : base(null! /* msg */, inner)
        {
        }

        protected BusinessCentralDataSourceConnectingToNavException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }


    /// <summary>
    /// Signals a web-service configuration problem. No details are stored beyond an inner
    /// exception.
    /// </summary>
    [SerializableAttribute]
    internal class NavWebServiceConfigurationException : BelroTiaException
    {
        public NavWebServiceConfigurationException() : base()
        {
        }

        public NavWebServiceConfigurationException(Exception inner)
            : base(null! /* msg */, inner)
        {
        }

        protected NavWebServiceConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Signals that the authorization settings for the web service are invalid. Separate types
    /// follow for empty settings and for a refused authorization.
    /// </summary>
    [SerializableAttribute]
    internal class NavWebServiceOffice365AuthorizationInvalidConfigurationException : BelroTiaException
    {
        public NavWebServiceOffice365AuthorizationInvalidConfigurationException() : base()
        {
        }

        public NavWebServiceOffice365AuthorizationInvalidConfigurationException(Exception inner)
            : base(null! /* msg */, inner)
        {
        }

        protected NavWebServiceOffice365AuthorizationInvalidConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Signals that the authorization settings are empty, as distinct from present but invalid.
    /// </summary>
    [SerializableAttribute]
    internal class NavWebServiceOffice365AuthorizationEmptyConfigurationException : BelroTiaException
    {
        public NavWebServiceOffice365AuthorizationEmptyConfigurationException() : base()
        {
        }

        public NavWebServiceOffice365AuthorizationEmptyConfigurationException(Exception inner)
            : base(null! /* msg */, inner)
        {
        }

        protected NavWebServiceOffice365AuthorizationEmptyConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Signals that authorization was attempted and refused. It carries only an optional inner
    /// exception.
    /// </summary>
    [SerializableAttribute]
    internal class NavWebServiceOffice365AuthorizationNotAuthorizedException : BelroTiaException
    {
        public NavWebServiceOffice365AuthorizationNotAuthorizedException() : base()
        {
        }

        public NavWebServiceOffice365AuthorizationNotAuthorizedException(Exception inner)
            : base(null! /* msg */, inner)
        {
        }

        protected NavWebServiceOffice365AuthorizationNotAuthorizedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Carries the caller's message for a failed web-service call and stores nothing in Data.
    /// </summary>
    [SerializableAttribute]
    internal class NavWebServiceInvocationException : BelroTiaException
    {
        /// <summary>
        /// Forwards with a null inner exception. The message passes through unchanged.
        /// </summary>
        public NavWebServiceInvocationException(string message)
            : this(message, null! /* inner */)
        {
        }

        public NavWebServiceInvocationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected NavWebServiceInvocationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reports a codeunit that could not be found, keeping its name in Data.
    /// </summary>
    [SerializableAttribute]
    internal class NavCodeunitNotFoundException : BelroTiaException
    {
        public string Codeunit { get { return (string)Data[CodeunitKey]!; } }

        private const string CodeunitKey = "Codeunit";

        /// <summary>
        /// Forwards with a null inner exception, so CodeunitKey is written in one place.
        /// </summary>
        public NavCodeunitNotFoundException(string codeunit)
            : this(codeunit, null! /* innerException */)
        {
        }

        public NavCodeunitNotFoundException(string codeunit, Exception inner)
            : base(null! /* msg */, inner)
        {
            Data[CodeunitKey] = codeunit;
        }

        protected NavCodeunitNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reports a function missing from a codeunit. It records both names.
    /// </summary>
    [SerializableAttribute]
    internal class NavCodeunitFunctionNotFoundException : BelroTiaException
    {
        public string Function { get { return (string)Data[FunctionKey]!; } }

        public string Codeunit { get { return (string)Data[CodeunitKey]!; } }

        private const string FunctionKey = "Function";

        private const string CodeunitKey = "Codeunit";

        /// <summary>
        /// The function name comes first and the codeunit second. Both are strings, so the order at
        /// call sites decides which property reports which name.
        /// </summary>
        public NavCodeunitFunctionNotFoundException(string function, string codeunit)
            : this(function, codeunit, null! /* innerException */)
        {
        }

        public NavCodeunitFunctionNotFoundException(string function, string codeunit, Exception inner)
            : base(null! /* msg */, inner)
        {
            Data[FunctionKey] = function;
            Data[CodeunitKey] = codeunit;
        }

        protected NavCodeunitFunctionNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reports a call with the wrong number of arguments, recording the function and both counts.
    /// </summary>
    [SerializableAttribute]
    internal class NavCodeunitFunctionArgumentCountException : BelroTiaException
    {
        public string Function { get { return (string)Data[FunctionKey]!; } }

        /// <summary>
        /// Unboxes the stored count. Both public constructors write it, so the cast finds an int.
        /// </summary>
        public int ArgsExpected { get { return (int)Data[ArgsExpectedKey]!; } }

        public int ArgsSpecified { get { return (int)Data[ArgsSpecifiedKey]!; } }

        private const string FunctionKey = "Function";

        private const string ArgsExpectedKey = "ArgsExpected";

        private const string ArgsSpecifiedKey = "ArgsSpecified";

        /// <summary>
        /// Forwards with a null inner exception, so all three keys are written in the four-argument
        /// constructor.
        /// </summary>
        public NavCodeunitFunctionArgumentCountException(string function, int argsExpected, int argsSpecified)
            : this(function, argsExpected, argsSpecified, null! /* innerException */)
        {
        }

        public NavCodeunitFunctionArgumentCountException(string function, int argsExpected, int argsSpecified, Exception inner)
            : base(null! /* msg */, inner)
        {
            Data[FunctionKey] = function;
            // Counts are boxed as given. For example, a function expecting 2 arguments called with
            // 3 reads back as ArgsExpected 2 and ArgsSpecified 3. No check here requires the two
            // values to differ.
            Data[ArgsExpectedKey] = argsExpected;
            Data[ArgsSpecifiedKey] = argsSpecified;
        }

        protected NavCodeunitFunctionArgumentCountException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }

    /// <summary>
    /// Reports an argument that could not be converted, recording its name and the target type as
    /// strings.
    /// </summary>
    [SerializableAttribute]
    internal class NavCodeunitArgumentConversionException : BelroTiaException
    {
        public string Name { get { return (string)Data[NameKey]!; } }

        public string Type { get { return (string)Data[TypeKey]!; } }

        private const string NameKey = "Name";

        private const string TypeKey = "Type";

        public NavCodeunitArgumentConversionException(string name, string type)
            : this(name, type, null! /* innerException */)
        {
        }

        public NavCodeunitArgumentConversionException(string name, string type, Exception inner)
            : base(null! /* msg */, inner)
        {
            // Name and type are written together, so both properties answer on any instance from
            // the public constructors.
            Data[NameKey] = name;
            Data[TypeKey] = type;
        }

        protected NavCodeunitArgumentConversionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Wraps a failure tied to a web-service URL. It copies the inner exception's message and keeps
    /// the URL in Data.
    /// </summary>
    [SerializableAttribute]
    internal class NavWebServiceUrlException : BelroTiaException
    {
        public string Url { get { return (string)Data[UrlKey]!; } }

        private const string UrlKey = "Url";

        /// <summary>
        /// inner must be non-null, since its Message is read in the base call before the URL is
        /// stored.
        /// </summary>
        public NavWebServiceUrlException(string url, Exception inner)
            : base(inner.Message, inner)
        {
            Data[UrlKey] = url;
        }

        protected NavWebServiceUrlException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Carries a caller-supplied message for a compilation failure and stores nothing in Data.
    /// </summary>
    [SerializableAttribute]
    internal class NavWebServiceCompilationException : BelroTiaException
    {
        public NavWebServiceCompilationException(string message)
            : this(message, null! /* inner */)
        {
        }

        public NavWebServiceCompilationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected NavWebServiceCompilationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reports a problem with the web-service description at a URL. Either a caller message or the
    /// inner exception's message becomes its text.
    /// </summary>
    [SerializableAttribute]
    internal class NavWebServiceWSDLException : BelroTiaException
    {
        public string Url { get { return (string)Data[UrlKey]!; } }

        private const string UrlKey = "Url";


        /// <summary>
        /// Uses the given message with no inner exception.
        /// </summary>
        public NavWebServiceWSDLException(string url, string message)
            : base(message, null! /* inner */)
        {
            Data[UrlKey] = url;
        }

        /// <summary>
        /// Copies the message from inner, so inner must not be null. Both constructors store the
        /// URL under the same key, so Url behaves the same either way.
        /// </summary>
        public NavWebServiceWSDLException(string url, Exception inner)
            : base(inner.Message, inner)
        {
            Data[UrlKey] = url;
        }

        protected NavWebServiceWSDLException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reports a missing permission on a table. The table name goes into Data, and the message is
    /// optional.
    /// </summary>
    [SerializableAttribute]
    internal class NavTablePermissionException : BelroTiaException
    {
        /// <summary>
        /// Public constant string, distinct from the private Data key below. Other code can
        /// reference it through the class name.
        /// </summary>
        public const string TableDataObjectType = "TableData";

        public string Table { get { return (string)Data[TableKey]!; } }

        private const string TableKey = "Table";

        /// <summary>
        /// Chains with a null message and then a null inner exception, so the three-argument
        /// constructor is the only one that writes TableKey.
        /// </summary>
        public NavTablePermissionException(string table) : this(table, null! /* message */)
        {
        }

        public NavTablePermissionException(string table, string message) : this(table, message, null! /* inner */)
        {
        }

        /// <summary>
        /// The message passes to the base unchanged and may be null when reached from the shorter
        /// constructors.
        /// </summary>
        public NavTablePermissionException(string table, string message, Exception inner) : base(message, inner)
        {
            Data[TableKey] = table;
        }

        protected NavTablePermissionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }


    /// <summary>
    /// Reports a field that needs an upper limit. The name is stored under "FieldName" and exposed
    /// as Field.
    /// </summary>
    [SerializableAttribute]
    internal class UpperLimitRequiredException : BelroTiaException
    {
        public string Field { get { return (string)Data[FieldNameKey]!; } }

        private const string FieldNameKey = "FieldName";

        /// <summary>
        /// Forwards with a null inner exception, so the field name is written in one place.
        /// </summary>
        public UpperLimitRequiredException(string fieldName)
            : this(fieldName, null! /* inner */)
        {
        }

        public UpperLimitRequiredException(string fieldName, Exception inner)
            : base(null! /* msg */, inner)
        {
            Data[FieldNameKey] = fieldName;
        }

        protected UpperLimitRequiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reports an invalid link filter on a virtual table, keeping the table name in Data.
    /// </summary>
    [SerializableAttribute]
    internal class InvalidVirtualTableLinkFilterException : BelroTiaException
    {
        public string Table { get { return (string)Data[TableNameKey]!; } }

        private const string TableNameKey = "TableName";

        /// <summary>
        /// Forwards with a null inner exception to the two-argument constructor.
        /// </summary>
        public InvalidVirtualTableLinkFilterException(string tableName)
            : this(tableName, null! /* inner */)
        {
        }

        public InvalidVirtualTableLinkFilterException(string tableName, Exception inner)
            : base(null! /* msg */, inner)
        {
            Data[TableNameKey] = tableName;
        }

        protected InvalidVirtualTableLinkFilterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reports a failed impersonation for a user name. It optionally carries a Win32 error code.
    /// </summary>
    [SerializableAttribute]
    internal class ImpersonationException : BelroTiaException
    {
        /// <summary>
        /// Checks Contains before unboxing because the (username, inner) constructor never writes
        /// the code. For example, an instance built with code 5 returns 5, while one built only
        /// from an inner exception returns null.
        /// </summary>
        public int? Win32ErrorCode { get { return Data.Contains(Win32ErrorCodeKey) ? (int)Data[Win32ErrorCodeKey]! : null; } }

        public string Username { get { return (string)Data[UsernameKey]!; } }

        private const string UsernameKey = "Username";

        private const string Win32ErrorCodeKey = "Win32ErrorCode";

        /// <summary>
        /// Forwards with a null inner exception, so the user name and code are written in the
        /// three-argument constructor.
        /// </summary>
        public ImpersonationException(string username, int win32ErrorCode) : this(username, win32ErrorCode, null! /* inner */)
        {
        }

        public ImpersonationException(string username, int win32ErrorCode, Exception inner) : base(null! /* msg */, inner)
        {
            Data[UsernameKey] = username;
            Data[Win32ErrorCodeKey] = win32ErrorCode;
        }

        /// <summary>
        /// Stores only the user name. This is the path that leaves Win32ErrorCode null.
        /// </summary>
        public ImpersonationException(string username, Exception inner) : base(null! /* msg */, inner)
        {
            Data[UsernameKey] = username;
        }

        protected ImpersonationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reports a calculated field value that does not fit its type, recording both as strings.
    /// </summary>
    [SerializableAttribute]
    internal class InvalidCalcFieldValueException : BelroTiaException
    {
        public string FieldValue { get { return (string)Data[FieldValueKey]!; } }

        public string FieldType { get { return (string)Data[FieldTypeKey]!; } }

        private const string FieldValueKey = "FieldValue";

        /// <summary>
        /// Key text is "FieldTypeKey". Code reading Data by raw key must use that exact string.
        /// </summary>
        private const string FieldTypeKey = "FieldTypeKey";

        /// <summary>
        /// Forwards with a null inner exception, so both keys are written in one place.
        /// </summary>
        public InvalidCalcFieldValueException(string fieldValue, string fieldType) : this(fieldValue, fieldType, null! /* inner */)
        {
        }

        public InvalidCalcFieldValueException(string fieldValue, string fieldType, Exception inner) : base(null! /* msg */, inner)
        {
            Data[FieldValueKey] = fieldValue;
            Data[FieldTypeKey] = fieldType;
        }

        protected InvalidCalcFieldValueException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reports a field type that is not supported here, keeping the type name in Data.
    /// </summary>
    [SerializableAttribute]
    internal class NavRecordIDFieldTypeNotSupportedException : BelroTiaException
    {
        public string FieldType { get { return (string)Data[FieldTypeKey]!; } }

        private const string FieldTypeKey = "FieldType";

        public NavRecordIDFieldTypeNotSupportedException(string fieldType) : this(fieldType, null! /* inner */)
        {
        }

        public NavRecordIDFieldTypeNotSupportedException(string fieldType, Exception inner) : base(null! /* msg */, inner)
        {
            Data[FieldTypeKey] = fieldType;
        }

        protected NavRecordIDFieldTypeNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reports an invalid link table, keeping the table name under "TableName", the same key text
    /// InvalidVirtualTableLinkFilterException uses.
    /// </summary>
    [SerializableAttribute]
    internal class InvalidAppDatabaseLinkTableException : BelroTiaException
    {
        public string Table { get { return (string)Data[TableNameKey]!; } }

        private const string TableNameKey = "TableName";

        public InvalidAppDatabaseLinkTableException(string tableName)
            : this(tableName, null! /* inner */)
        {
        }

        public InvalidAppDatabaseLinkTableException(string tableName, Exception inner)
            : base(null! /* msg */, inner)
        {
            Data[TableNameKey] = tableName;
        }

        protected InvalidAppDatabaseLinkTableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Signals that no drilldown server is defined. It carries only an optional inner exception.
    /// </summary>
    [SerializableAttribute]
    internal class DrilldownServerUndefinedException : BelroTiaException
    {
        public DrilldownServerUndefinedException() : base()
        {
        }

        public DrilldownServerUndefinedException(Exception inner)
            : base(null! /* msg */, inner)
        {
        }

        protected DrilldownServerUndefinedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Signals a timeout from the remote data service. The parameterless constructor forwards a
    /// null inner exception, so both constructors end in base(null, inner).
    /// </summary>
    [SerializableAttribute]
    internal class RemoteDataServiceTimeoutException : BelroTiaException
    {
        public RemoteDataServiceTimeoutException()
            : this(null! /* inner */)
        {
        }

        public RemoteDataServiceTimeoutException(Exception inner)
            : base(null! /* msg */, inner)
        {
        }

        protected RemoteDataServiceTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
