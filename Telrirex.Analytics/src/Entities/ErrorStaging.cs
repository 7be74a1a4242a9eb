/*
 * Flat row that joins the Error columns, keyed by ErrorId, with the SourceId and Source of
 * ErrorSource.
 */
using System;

namespace Telrirex.Analytics.Entities
{
    public partial class ErrorStaging
    {
        /// <summary>
        /// Integer key of its own, unlike the Guid keys of Error and ErrorSource.
        /// </summary>
        public int Id { get; set; }
        public System.Guid ErrorId { get; set; }
        public string ExceptionType { get; set; }
        public byte IsJetException { get; set; }
        public System.DateTime EventDate { get; set; }
        public long Count { get; set; }
        public System.Guid SourceId { get; set; }
        public string Source { get; set; }
	    public string EventVersion { get; set; }

    }
}
