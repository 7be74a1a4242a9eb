/*
 * Declares four BelroTiaException subclasses. Three of them each record one string in the
 * inherited Data dictionary under their own key, set by a two-argument constructor that the
 * one-argument form reaches with a null inner exception. AggregateCubeQueryNotSupportedException
 * instead takes an optional message, passes it straight to the base, and keeps nothing in Data.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidMeasureException : BelroTiaException
    {
        private const String MemberKey = "Member";
        public String Member => (String) Data[MemberKey];

        public InvalidMeasureException(String member) : this(member, null)
        {
        }

        /// <summary>
        /// The member string is not passed to the base, so callers must read it from Member and
        /// will not find it in the message.
        /// </summary>
        public InvalidMeasureException(String member, Exception inner) : base(null, inner)
        {
            Data[MemberKey] = member;
        }

        protected InvalidMeasureException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Mirrors the usual exception constructor set, so unlike the other types in this file, the
    /// caller controls the message.
    /// </summary>
    [Serializable]
    internal class AggregateCubeQueryNotSupportedException : BelroTiaException
    {
        public AggregateCubeQueryNotSupportedException()
        {
        }

        public AggregateCubeQueryNotSupportedException(String message) : base(message)
        {
        }

        public AggregateCubeQueryNotSupportedException(String message, Exception inner) : base(message, inner)
        {
        }

        protected AggregateCubeQueryNotSupportedException(SerializationInfo info, StreamingContext context) : base(info,
            context)
        {
        }
    }

    /// <summary>
    /// CubeDimensionAmbiguousException and CubeHierarchyAmbiguousException differ only in key and
    /// property name. Each stores the string it is given, including null, and the base gets a null
    /// message.
    /// </summary>
    [Serializable]
    internal class CubeDimensionAmbiguousException : BelroTiaException
    {
        private const String DimensionKey = "Dimension";
        public String Dimension => (String) Data[DimensionKey];

        public CubeDimensionAmbiguousException(String dimension) : this(dimension, null)
        {
        }

        public CubeDimensionAmbiguousException(String dimension, Exception inner) : base(null, inner)
        {
            Data[DimensionKey] = dimension;
        }

        protected CubeDimensionAmbiguousException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class CubeHierarchyAmbiguousException : BelroTiaException
    {
        private const String HierarchyKey = "Hierarchy";
        public String Hierarchy => (String) Data[HierarchyKey];

        public CubeHierarchyAmbiguousException(String hierarchy) : this(hierarchy, null)
        {
        }

        public CubeHierarchyAmbiguousException(String hierarchy, Exception inner) : base(null, inner)
        {
            Data[HierarchyKey] = hierarchy;
        }

        protected CubeHierarchyAmbiguousException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
