/*
 * Declares more BelroTiaException subclasses, most of which carry no data and only signal a
 * condition by their type. Those types have a parameterless constructor and an inner-exception
 * constructor, each giving the base a null message. Two types record values in the inherited Data
 * dictionary: one a table name under "Table", the other a pair of integers that are boxed on write
 * and unboxed by their properties. NavGlobalDimensionNullCodeFieldException offers only the
 * wrapping constructor.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    /// <summary>
    /// From here through NavAdvancedDimensionNotSupportedException the types hold no data. Throwing
    /// one reports the condition by type alone, optionally with the caught cause as the inner
    /// exception.
    /// </summary>
    [Serializable]
    internal class LimitNotSupportedException : BelroTiaException
    {
        public LimitNotSupportedException()
        {
        }

        public LimitNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected LimitNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class LimitPercentageNotSupportedException : BelroTiaException
    {
        public LimitPercentageNotSupportedException()
        {
        }

        public LimitPercentageNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected LimitPercentageNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class SortBySumNotSupportedException : BelroTiaException
    {
        public SortBySumNotSupportedException()
        {
        }

        public SortBySumNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected SortBySumNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class FlowFiltersNotSupportedInFieldCacheException : BelroTiaException
    {
        public FlowFiltersNotSupportedInFieldCacheException()
        {
        }

        public FlowFiltersNotSupportedInFieldCacheException(Exception inner) : base(null, inner)
        {
        }

        protected FlowFiltersNotSupportedInFieldCacheException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class ArrayFilterNotSupportedException : BelroTiaException
    {
        public ArrayFilterNotSupportedException()
        {
        }

        public ArrayFilterNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected ArrayFilterNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class CalcFieldNotSupportedException : BelroTiaException
    {
        public CalcFieldNotSupportedException()
        {
        }

        public CalcFieldNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected CalcFieldNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class CalcFieldInLinkFieldNotSupportedException : BelroTiaException
    {
        public CalcFieldInLinkFieldNotSupportedException()
        {
        }

        public CalcFieldInLinkFieldNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected CalcFieldInLinkFieldNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class NavAdvancedDimensionNotSupportedException : BelroTiaException
    {
        public NavAdvancedDimensionNotSupportedException()
        {
        }

        public NavAdvancedDimensionNotSupportedException(Exception inner) : base(null, inner)
        {
        }

        protected NavAdvancedDimensionNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Uses the same Table pattern as the query exceptions, and its "Table" key is private to this
    /// class.
    /// </summary>
    [Serializable]
    internal class NavAdvancedDimensionRelationshipNotFoundException : BelroTiaException
    {
        private const String TableKey = "Table";
        public String Table => (String) Data[TableKey];

        /// <summary>
        /// Forwards to the two-argument constructor with a null inner exception, so the table entry
        /// is written on both paths.
        /// </summary>
        public NavAdvancedDimensionRelationshipNotFoundException(String table) : this(table, null)
        {
        }

        public NavAdvancedDimensionRelationshipNotFoundException(String table, Exception inner) : base(null, inner)
        {
            Data[TableKey] = table;
        }

        protected NavAdvancedDimensionRelationshipNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Has no parameterless constructor, so it is always created with an inner exception argument
    /// and a null message.
    /// </summary>
    [Serializable]
    internal class NavGlobalDimensionNullCodeFieldException : BelroTiaException
    {
        public NavGlobalDimensionNullCodeFieldException(Exception inner) : base(null, inner)
        {
        }

        protected NavGlobalDimensionNullCodeFieldException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Stores two Int32 values rather than strings, and Data holds them as boxed objects.
    /// </summary>
    [Serializable]
    internal class InvalidGpGlSegmentException : BelroTiaException
    {
        private const String InvalidSegmentKey = "InvalidSegment";
        private const String SegmentCountKey = "SegmentCount";
        /// <summary>
        /// The (Int32) cast unboxes the stored object. It succeeds because both public constructors
        /// store an Int32, and it would throw if the entry were missing or held another type.
        /// </summary>
        public Int32 InvalidSegment => (Int32) Data[InvalidSegmentKey];
        public Int32 SegmentCount => (Int32) Data[SegmentCountKey];

        public InvalidGpGlSegmentException(Int32 segment, Int32 segmentCount) : this(segment, segmentCount, null)
        {
        }

        /// <summary>
        /// For example, (7, 5) stores 7 under "InvalidSegment" and 5 under "SegmentCount"; the
        /// constructor does not compare the two values.
        /// </summary>
        public InvalidGpGlSegmentException(Int32 segment, Int32 segmentCount, Exception inner) : base(null, inner)
        {
            Data[InvalidSegmentKey] = segment;
            Data[SegmentCountKey] = segmentCount;
        }

        protected InvalidGpGlSegmentException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
