/*
 * Exception with no data of its own, built either empty or around an inner exception, with a
 * protected constructor for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidFiltersForLinkFieldException : BelroTiaException
    {
        public InvalidFiltersForLinkFieldException() : base()
        {
        }

        /// <summary>
        /// The named argument reaches the base through its innerException parameter without giving
        /// a message.
        /// </summary>
        public InvalidFiltersForLinkFieldException( Exception inner ) : base( innerException: inner )
        {
        }

        protected InvalidFiltersForLinkFieldException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
