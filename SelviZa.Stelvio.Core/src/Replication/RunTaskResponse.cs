/*
 * Collects the result of a task run along with one response per query, and derives the error and
 * cancellation state from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelviZa.Stelvio.Core.Replication
{
    [DataContract(Namespace = "stelvio")]
    public class RunTaskResponse
    {
        [DataMember]
        public DateTimeOffset End { get; set; }

        [DataMember]
        public Exception Exception { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public DateTimeOffset Start { get; set; }

        [DataMember]
        public List<RunQueryResponse> Queries { get; set; } = new List<RunQueryResponse>();

        [DataMember]
        public string ConnectorTypeName { get; set; }

        public RunQueryResponse FindQueryStatus(string sourceTableName)
        {
            // Matches the source name while ignoring case and returns the first hit. It returns
            // null when nothing matches or when the list is null.
            return Queries?.Find(query => string.Equals(query.SourceName, sourceTableName, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<Exception> GetAllExceptions()
        {
            // The task-level exception comes first, followed by each query's exception, with nulls
            // dropped.
            return new[] { Exception }.Concat(Queries.Select(x => x.Exception)).Where(e => e != null);
        }

        public bool HasExceptions()
        {
            return GetAllExceptions().Any();
        }

        public bool IsCancelled()
        {
            // OfType also matches subclasses such as TaskCanceledException.
            return GetAllExceptions().OfType<OperationCanceledException>().Any();
        }
    }
}
