/*
 * JetFunctionArgumentException subtype whose argument text becomes the base message directly, so
 * it is caught by handlers for the parent type.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidWhatArgumentException : JetFunctionArgumentException
    {
        /// <summary>
        /// The what string is used only as the message and is not kept in Data.
        /// </summary>
        public InvalidWhatArgumentException( string what ) : base( what )
        {
        }

        public InvalidWhatArgumentException( string what, Exception inner ) : base( what, inner )
        {
        }

        protected InvalidWhatArgumentException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
