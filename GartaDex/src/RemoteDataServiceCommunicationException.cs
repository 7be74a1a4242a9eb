/*
 * Exception with no data of its own, whose parameterless form chains to the inner-exception form
 * so one base call serves both.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class RemoteDataServiceCommunicationException : BelroTiaException
    {
        /// <summary>
        /// Passing null selects the Exception overload, the only single-argument public
        /// constructor.
        /// </summary>
        public RemoteDataServiceCommunicationException() : this( null )
        {
        }

        public RemoteDataServiceCommunicationException( Exception inner ) : base( innerException: inner )
        {
        }

        protected RemoteDataServiceCommunicationException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
