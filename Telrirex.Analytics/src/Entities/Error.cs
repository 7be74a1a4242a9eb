/*
 * Row for an exception type and its Count. ErrorStaging holds these same columns together with
 * those of ErrorSource.
 */
using System;

namespace Telrirex.Analytics.Entities
{
    public partial class Error
    {
        public System.Guid Id { get; set; }
        public string ExceptionType { get; set; }
        public byte IsJetException { get; set; }
        public System.DateTime EventDate { get; set; }
        public long Count { get; set; }
	    public string EventVersion { get; set; }
    }
}
