/*
 * Exception without extra data, available as an empty instance, a wrapper around an inner
 * exception, or a deserialized instance.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class NpCodeunitNotSupportedForDataSourceException : BelroTiaException
    {
        /// <summary>
        /// The base's parameterless constructor runs implicitly.
        /// </summary>
        public NpCodeunitNotSupportedForDataSourceException()
        {
        }

        public NpCodeunitNotSupportedForDataSourceException( Exception inner ) : base( innerException: inner )
        {
        }

        protected NpCodeunitNotSupportedForDataSourceException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
