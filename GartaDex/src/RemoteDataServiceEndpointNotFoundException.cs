/*
 * Exception that records an endpoint address in Data under a key derived from the property name,
 * with an optional inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class RemoteDataServiceEndpointNotFoundException : BelroTiaException
    {
        /// <summary>
        /// nameof yields the text EndpointAddress, which keeps the key tied to the property name.
        /// </summary>
        private const string EndpointAddressKey = nameof(EndpointAddress);

        public string EndpointAddress => (string)this.Data[EndpointAddressKey];

        public RemoteDataServiceEndpointNotFoundException( string endpointAddress )
            : this( endpointAddress: endpointAddress, inner: null )
        {
        }

        /// <summary>
        /// The address is not passed to the base; only the inner exception is, so the address can
        /// be reached only through EndpointAddress or Data.
        /// </summary>
        public RemoteDataServiceEndpointNotFoundException( string endpointAddress, Exception inner )
            : base( innerException: inner )
        {
            this.Data[EndpointAddressKey] = endpointAddress;
        }

        protected RemoteDataServiceEndpointNotFoundException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
