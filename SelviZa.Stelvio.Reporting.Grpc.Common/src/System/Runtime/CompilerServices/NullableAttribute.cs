using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// This attribute is used to indicate the nullability of reference types as specified in official proposal.
    /// https://github.com/dotnet/roslyn/issues/34006
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter
        | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// One flag per type position in the annotated signature, in order.
        /// </summary>
        public readonly byte[] NullableFlags;

        /// <summary>
        /// This attribute is used to indicate the nullability of reference types as specified in official proposal.
        /// https://github.com/dotnet/roslyn/issues/34006
        /// </summary>
        public NullableAttribute(byte flag) => this.NullableFlags = new byte[] { flag };

        /// <summary>
        /// This attribute is used to indicate the nullability of reference types as specified in official proposal.
        /// https://github.com/dotnet/roslyn/issues/34006
        /// </summary>
        public NullableAttribute(byte[] flags) => this.NullableFlags = flags;
    }
}
