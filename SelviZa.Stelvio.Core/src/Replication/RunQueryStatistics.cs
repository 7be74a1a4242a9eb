/*
 * Holds the inserted, updated and deleted row counts for one query run as long values, together
 * with the mode the run used.
 */
using System.Runtime.Serialization;

namespace SelviZa.Stelvio.Core.Replication
{
    [DataContract(Namespace = "stelvio")]
    public class RunQueryStatistics
    {
        [DataMember]
        public long InsertedRowsCount { get; set; }

        [DataMember]
        public long UpdatedRowsCount { get; set; }

        [DataMember]
        public long DeletedRowsCount { get; set; }

        [DataMember]
        public ReplicateMode Mode { get; set; }
    }
}
