/*
 * Exception that always takes a caller-supplied message, with an optional inner exception; it has
 * no parameterless constructor.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class ProviderNotFoundException : BelroTiaException
    {
        /// <summary>
        /// The message is forwarded unchanged to the base.
        /// </summary>
        public ProviderNotFoundException( string message ) : base( message )
        {
        }

        public ProviderNotFoundException( string message, Exception inner ) : base( message, inner )
        {
        }

        protected ProviderNotFoundException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
