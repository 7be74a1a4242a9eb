/*
 * Row naming a Source string with its own SourceId and an ErrorId. ErrorStaging carries both
 * fields next to the error columns.
 */
using System;

namespace Telrirex.Analytics.Entities
{
    public partial class ErrorSource
    {
        public System.Guid SourceId { get; set; }
        public string Source { get; set; }
        public System.Guid ErrorId { get; set; }
        public System.DateTime EventDate { get; set; }
	    public string EventVersion { get; set; }

    }
}
