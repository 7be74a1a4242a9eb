/*
 * Exception with no data of its own; it is created empty, around an inner exception, or through
 * the serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidSqlEqualsFunctionException : BelroTiaException
    {
        public InvalidSqlEqualsFunctionException()
        {
        }

        /// <summary>
        /// Forwards only the inner exception, with no message.
        /// </summary>
        public InvalidSqlEqualsFunctionException( Exception inner ) : base( innerException: inner )
        {
        }

        protected InvalidSqlEqualsFunctionException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
