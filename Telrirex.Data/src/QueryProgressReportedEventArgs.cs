/*
 * Event data for a query progress report, carrying a progress type and a message. As a data
 * contract, it keeps unknown members in ExtensionData so they survive a deserialize-serialize
 * round trip.
 */
using System;
using System.Runtime.Serialization;

#pragma warning disable 1591
namespace Telrirex.Data
{
	[DataContract]
    internal class QueryProgressReportedEventArgs : EventArgs, IExtensibleDataObject
    {
        [DataMember]
        public QueryProgressType QueryProgressType { get; private set; }

        [DataMember]
        public string Message { get; private set; }

        public ExtensionDataObject ExtensionData { get; set; }

        public QueryProgressReportedEventArgs(QueryProgressType progressType, string message)
        {
            this.QueryProgressType = progressType;
            this.Message = message;
        }
    }
}
#pragma warning restore 1591
