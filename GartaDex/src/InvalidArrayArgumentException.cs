/*
 * Specialisation of JetFunctionArgumentException whose parameter text goes straight through as the
 * base message; a catch of the parent type also catches this one.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidArrayArgumentException : JetFunctionArgumentException
    {
        /// <summary>
        /// The parameter string is used as the message, not kept in Data.
        /// </summary>
        public InvalidArrayArgumentException( string parameter ) : base( parameter )
        {
        }

        public InvalidArrayArgumentException( string parameter, Exception inner ) : base( parameter, inner )
        {
        }

        protected InvalidArrayArgumentException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
