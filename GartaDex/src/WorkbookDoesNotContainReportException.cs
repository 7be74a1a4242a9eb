/*
 * Exception without extra data; it can be created empty, around an inner exception, or through the
 * protected serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class WorkbookDoesNotContainReportException : BelroTiaException
    {
        /// <summary>
        /// Uses the base's parameterless constructor implicitly.
        /// </summary>
        public WorkbookDoesNotContainReportException()
        {
        }

        public WorkbookDoesNotContainReportException( Exception inner ) : base( innerException: inner )
        {
        }

        protected WorkbookDoesNotContainReportException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
