/*
 * Exception with no data of its own, available empty, around an inner exception, or through
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class SqlEqualsNotSupportedException : BelroTiaException
    {
        public SqlEqualsNotSupportedException()
        {
        }

        /// <summary>
        /// Forwards only the inner exception, by name.
        /// </summary>
        public SqlEqualsNotSupportedException( Exception inner ) : base( innerException: inner )
        {
        }

        protected SqlEqualsNotSupportedException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
