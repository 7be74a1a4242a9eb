/*
 * Exception that can only be created empty, apart from the protected serialization constructor; it
 * takes no message or inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class ReportRunFailedException : BelroTiaException
    {
        public ReportRunFailedException() : base()
        {
        }

        protected ReportRunFailedException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
