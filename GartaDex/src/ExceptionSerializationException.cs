/*
 * Exception that copies an inner exception's message, stack trace and runtime type into itself. It
 * keeps the trace and the type in Data, and overrides StackTrace to return the copied trace
 * instead of its own.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class ExceptionSerializationException : BelroTiaException
    {
        private const string StackTraceKey = "StackTrace";
        private const string OriginalExceptionTypeKey = "OriginalExceptionType";

        /// <summary>
        /// Returns the trace captured from the inner exception, not the one recorded when this
        /// exception is thrown.
        /// </summary>
        public override string StackTrace => (string)Data[StackTraceKey];

        public Type OriginalExceptionType => (Type)this.Data[OriginalExceptionTypeKey];

        /// <summary>
        /// inner must be non-null because its Message is read in the base call; inner is not
        /// attached as InnerException, and only its details are copied.
        /// </summary>
        public ExceptionSerializationException( Exception inner ) : base( inner.Message )
        {
            this.Data[StackTraceKey] = inner.StackTrace;
            this.Data[OriginalExceptionTypeKey] = inner.GetType();
        }

        protected ExceptionSerializationException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
