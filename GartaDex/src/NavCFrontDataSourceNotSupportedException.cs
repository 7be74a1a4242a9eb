/*
 * Exception with no data of its own, whose parameterless form chains to the inner-exception form
 * so both reach the base in one call.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class NavCFrontDataSourceNotSupportedException : BelroTiaException
    {
        /// <summary>
        /// The named argument inner: null selects the Exception constructor explicitly.
        /// </summary>
        public NavCFrontDataSourceNotSupportedException() : this( inner: null )
        {
        }

        public NavCFrontDataSourceNotSupportedException( Exception inner ) : base( innerException: inner )
        {
        }

        protected NavCFrontDataSourceNotSupportedException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
