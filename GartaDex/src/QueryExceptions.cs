/*
 * Declares the BelroTiaException subclasses for tables, keys, fields, filters and query features
 * that the program refuses. Many carry one string, stored in the inherited Data dictionary under a
 * per-class constant key and read back by a property that casts the entry to String. The
 * one-argument constructor of each chains to the two-argument one with a null inner exception, and
 * most give the base a null message. InvalidFilterException is the parent of three filter
 * subclasses, and DuplicateCubeLevelKeyException alone keeps its values in auto-properties rather
 * than in Data.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    /// <summary>
    /// Records the table name it is given under the key "Table", which is private to this class.
    /// </summary>
    [Serializable]
    internal class RecordKeyNotSupportedException : BelroTiaException
    {
        private const String TableKey = "Table";
        /// <summary>
        /// Returns the entry set by the constructor; a null table is stored as a null value, and
        /// the cast then returns null.
        /// </summary>
        public String Table => (String) Data[TableKey];

        public RecordKeyNotSupportedException(String table) : this(table, null)
        {
        }

        /// <summary>
        /// The base gets a null message, so the table name can be read only through Table or
        /// Data["Table"].
        /// </summary>
        public RecordKeyNotSupportedException(String table, Exception inner) : base(null, inner)
        {
            Data[TableKey] = table;
        }

        protected RecordKeyNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Same layout as RecordKeyNotSupportedException and also keyed by "Table". Each instance has
    /// its own Data dictionary, so the two types never overwrite each other's entries.
    /// </summary>
    [Serializable]
    internal class InvalidKeyException : BelroTiaException
    {
        private const String TableKey = "Table";
        public String Table => (String) Data[TableKey];

        public InvalidKeyException(String table) : this(table, null)
        {
        }

        public InvalidKeyException(String table, Exception inner) : base(null, inner)
        {
            Data[TableKey] = table;
        }

        protected InvalidKeyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The field-carrying types from here through FieldNotFoundInFieldCacheException share one
    /// shape: a private "Field" key, a property that casts Data["Field"] to String, and a
    /// one-argument constructor that forwards to the two-argument one with the inner exception set
    /// to null.
    /// </summary>
    [Serializable]
    internal class InvalidFieldException : BelroTiaException
    {
        private const String FieldKey = "Field";
        public String Field => (String) Data[FieldKey];

        /// <summary>
        /// For example, new InvalidFieldException("Amount") calls the next constructor with
        /// ("Amount", null), which stores "Amount" under "Field". Field then returns "Amount", and
        /// the base gets a null inner exception.
        /// </summary>
        public InvalidFieldException(String field) : this(field, null)
        {
        }

        public InvalidFieldException(String field, Exception inner) : base(null, inner)
        {
            Data[FieldKey] = field;
        }

        protected InvalidFieldException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class InvalidSortFieldException : BelroTiaException
    {
        private const String FieldKey = "Field";
        public String Field => (String) Data[FieldKey];

        public InvalidSortFieldException(String field) : this(field, null)
        {
        }

        public InvalidSortFieldException(String field, Exception inner) : base(null, inner)
        {
            Data[FieldKey] = field;
        }

        protected InvalidSortFieldException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class DisabledFieldException : BelroTiaException
    {
        private const String FieldKey = "Field";
        public String Field => (String) Data[FieldKey];

        public DisabledFieldException(String field) : this(field, null)
        {
        }

        public DisabledFieldException(String field, Exception inner) : base(null, inner)
        {
            // The Data write comes after the base call and runs even when field is null, so the
            // "Field" key is always present and may hold a null value.
            Data[FieldKey] = field;
        }

        protected DisabledFieldException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class InvalidSumFieldException : BelroTiaException
    {
        private const String FieldKey = "Field";
        public String Field => (String) Data[FieldKey];

        public InvalidSumFieldException(String field) : this(field, null)
        {
        }

        public InvalidSumFieldException(String field, Exception inner) : base(null, inner)
        {
            Data[FieldKey] = field;
        }

        protected InvalidSumFieldException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// BinaryFieldNotSupportedException and BinaryFieldRequiredException carry the same payload, so
    /// a handler tells them apart by type, not by Field.
    /// </summary>
    [Serializable]
    internal class BinaryFieldNotSupportedException : BelroTiaException
    {
        private const String FieldKey = "Field";
        public String Field => (String) Data[FieldKey];

        public BinaryFieldNotSupportedException(String field) : this(field, null)
        {
        }

        public BinaryFieldNotSupportedException(String field, Exception inner) : base(null, inner)
        {
            Data[FieldKey] = field;
        }

        protected BinaryFieldNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class BinaryFieldRequiredException : BelroTiaException
    {
        private const String FieldKey = "Field";
        public String Field => (String) Data[FieldKey];

        public BinaryFieldRequiredException(String field) : this(field, null)
        {
        }

        public BinaryFieldRequiredException(String field, Exception inner) : base(null, inner)
        {
            Data[FieldKey] = field;
        }

        protected BinaryFieldRequiredException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// FlowFieldRequiredException and FlowFilterFieldRequiredException also differ only by type;
    /// both read their field from the same "Field" key.
    /// </summary>
    [Serializable]
    internal class FlowFieldRequiredException : BelroTiaException
    {
        private const String FieldKey = "Field";
        public String Field => (String) Data[FieldKey];

        public FlowFieldRequiredException(String field) : this(field, null)
        {
        }

        public FlowFieldRequiredException(String field, Exception inner) : base(null, inner)
        {
            Data[FieldKey] = field;
        }

        protected FlowFieldRequiredException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class FlowFilterFieldRequiredException : BelroTiaException
    {
        private const String FieldKey = "Field";
        public String Field => (String) Data[FieldKey];

        public FlowFilterFieldRequiredException(String field) : this(field, null)
        {
        }

        public FlowFilterFieldRequiredException(String field, Exception inner) : base(null, inner)
        {
            Data[FieldKey] = field;
        }

        protected FlowFilterFieldRequiredException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Stores just the field name; nothing else about the link is recorded.
    /// </summary>
    [Serializable]
    internal class TimeFieldNotSupportedAsLinkException : BelroTiaException
    {
        private const String FieldKey = "Field";
        public String Field => (String) Data[FieldKey];

        public TimeFieldNotSupportedAsLinkException(String field) : this(field, null)
        {
        }

        public TimeFieldNotSupportedAsLinkException(String field, Exception inner) : base(null, inner)
        {
            Data[FieldKey] = field;
        }

        protected TimeFieldNotSupportedAsLinkException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class FieldNotFoundInFieldCacheException : BelroTiaException
    {
        private const String FieldKey = "Field";
        public String Field => (String) Data[FieldKey];

        public FieldNotFoundInFieldCacheException(String field) : this(field, null)
        {
        }

        public FieldNotFoundInFieldCacheException(String field, Exception inner) : base(null, inner)
        {
            Data[FieldKey] = field;
        }

        protected FieldNotFoundInFieldCacheException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Not sealed: InvalidFlowFilterException, InvalidMeasureFilterException and
    /// InvalidCubeDimensionFilterException derive from it. A catch for this type also catches them,
    /// and every instance of them gets its "Filter" entry from the constructor here.
    /// </summary>
    [Serializable]
    internal class InvalidFilterException : BelroTiaException
    {
        private const String FilterKey = "Filter";
        public String Filter => (String) Data[FilterKey];

        public InvalidFilterException(String filter) : this(filter, null)
        {
        }

        /// <summary>
        /// Each subclass ends up here, so "Filter" is written before any entries a subclass adds.
        /// </summary>
        public InvalidFilterException(String filter, Exception inner) : base(null, inner)
        {
            Data[FilterKey] = filter;
        }

        protected InvalidFilterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class InvalidFlowFilterException : InvalidFilterException
    {
        /// <summary>
        /// Adds no state and does all its work in the InvalidFilterException constructors; it
        /// differs from its parent only by type.
        /// </summary>
        public InvalidFlowFilterException(String filter) : base(filter)
        {
        }

        public InvalidFlowFilterException(String filter, Exception inner) : base(filter, inner)
        {
        }

        protected InvalidFlowFilterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class InvalidMeasureFilterException : InvalidFilterException
    {
        /// <summary>
        /// Chains through this(null) to base(filter), then to InvalidFilterException(null, null),
        /// so even the parameterless form stores a "Filter" entry with a null value.
        /// </summary>
        public InvalidMeasureFilterException() : this(null)
        {
        }

        public InvalidMeasureFilterException(String filter) : base(filter)
        {
        }

        public InvalidMeasureFilterException(String filter, Exception inner) : base(filter, inner)
        {
        }

        protected InvalidMeasureFilterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Adds two entries beside Filter. Their keys differ from "Filter", so all three sit together
    /// in one Data dictionary.
    /// </summary>
    [Serializable]
    internal class InvalidCubeDimensionFilterException : InvalidFilterException
    {
        private const String FoundTokenKey = "FoundToken";
        private const String ExpectedTokenKey = "ExpectedToken";
        public String FoundToken => (String) Data[FoundTokenKey];
        public String ExpectedToken => (String) Data[ExpectedTokenKey];

        public InvalidCubeDimensionFilterException(String filter, String foundToken, String expectedToken)
            : this(filter, foundToken, expectedToken, null)
        {
        }

        /// <summary>
        /// The base constructor stores the filter first and the token entries are written
        /// afterwards. For example, ("A", "x", "y") leaves Data with Filter "A", FoundToken "x" and
        /// ExpectedToken "y".
        /// </summary>
        public InvalidCubeDimensionFilterException(String filter, String foundToken, String expectedToken, Exception inner)
            : base(filter, inner)
        {
            Data[FoundTokenKey] = foundToken;
            Data[ExpectedTokenKey] = expectedToken;
        }

        protected InvalidCubeDimensionFilterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Derives straight from BelroTiaException, not from InvalidFilterException. A catch for
    /// InvalidFilterException does not catch it, and it carries no Filter entry.
    /// </summary>
    [Serializable]
    internal class InvalidBlankFilterException : BelroTiaException
    {
        public InvalidBlankFilterException()
        {
        }

        public InvalidBlankFilterException(Exception inner) : base(null, inner)
        {
        }

        protected InvalidBlankFilterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Apart from InvalidConnectionStringException, the types from here to
    /// CubeValueNotSupportedException carry no data. Each has a parameterless constructor and one
    /// that wraps an inner exception with a null message.
    /// </summary>
    [Serializable]
    internal class CompaniesNotSupportedException : BelroTiaException
    {
        public CompaniesNotSupportedException()
        {
        }

        public CompaniesNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected CompaniesNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class FriendlyNamesNotInstalledException : BelroTiaException
    {
        public FriendlyNamesNotInstalledException()
        {
        }

        public FriendlyNamesNotInstalledException(Exception inner) : base(null, inner)
        {
        }

        protected FriendlyNamesNotInstalledException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class InvalidConnectionStringException : BelroTiaException
    {
        private const String ProviderMessageKey = "ProviderMessage";
        public String ProviderMessage => (String) Data[ProviderMessageKey];

        /// <summary>
        /// this(null) resolves to the single-string constructor, which adds a null inner exception.
        /// </summary>
        public InvalidConnectionStringException() : this(null)
        {
        }

        public InvalidConnectionStringException(String providerMessage) : this(providerMessage, null)
        {
        }

        /// <summary>
        /// Unlike most types in this file, passes the provider message to the base as the message
        /// and also stores it in Data, so it can be read either way. The parameterless form stores
        /// a null entry.
        /// </summary>
        public InvalidConnectionStringException(String providerMessage, Exception inner) : base(providerMessage, inner)
        {
            Data[ProviderMessageKey] = providerMessage;
        }

        protected InvalidConnectionStringException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class OpenEndedRangeFiltersNotSupportedException : BelroTiaException
    {
        public OpenEndedRangeFiltersNotSupportedException()
        {
        }

        public OpenEndedRangeFiltersNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected OpenEndedRangeFiltersNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class LinkFiltersNotSupportedException : BelroTiaException
    {
        public LinkFiltersNotSupportedException()
        {
        }

        public LinkFiltersNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected LinkFiltersNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class FormulaFieldsNotSupportedException : BelroTiaException
    {
        public FormulaFieldsNotSupportedException()
        {
        }

        public FormulaFieldsNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected FormulaFieldsNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class FlowFieldNotSupportedException : BelroTiaException
    {
        public FlowFieldNotSupportedException()
        {
        }

        public FlowFieldNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected FlowFieldNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class NestedLinksFieldNotSupportedException : BelroTiaException
    {
        public NestedLinksFieldNotSupportedException()
        {
        }

        public NestedLinksFieldNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected NestedLinksFieldNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class KeysNotSupportedException : BelroTiaException
    {
        public KeysNotSupportedException()
        {
        }

        public KeysNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected KeysNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class CubeValueNotSupportedException : BelroTiaException
    {
        public CubeValueNotSupportedException()
        {
        }

        public CubeValueNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected CubeValueNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Holds its two names in auto-properties with private setters rather than in Data, so they are
    /// not entries in the Data dictionary.
    /// </summary>
    [Serializable]
    internal class DuplicateCubeLevelKeyException : BelroTiaException
    {
        public String MemberName { get; private set; }
        public String LevelName { get; private set; }

        public DuplicateCubeLevelKeyException(String memberName, String levelName) : this(memberName, levelName, null)
        {
        }

        /// <summary>
        /// Assigns both names after the base call; neither is checked, so either may be null.
        /// </summary>
        public DuplicateCubeLevelKeyException(String memberName, String levelName, Exception inner) : base(null, inner)
        {
            MemberName = memberName;
            LevelName = levelName;
        }

        protected DuplicateCubeLevelKeyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
