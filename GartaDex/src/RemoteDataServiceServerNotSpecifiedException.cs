/*
 * Exception with no extra data; the empty constructor chains to the inner-exception one with null,
 * so both reach the base the same way.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class RemoteDataServiceServerNotSpecifiedException : BelroTiaException
    {
        /// <summary>
        /// Null matches the Exception overload, the only public single-argument constructor.
        /// </summary>
        public RemoteDataServiceServerNotSpecifiedException() : this( null )
        {
        }

        public RemoteDataServiceServerNotSpecifiedException( Exception inner ) : base( innerException: inner )
        {
        }

        protected RemoteDataServiceServerNotSpecifiedException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
