/*
 * Maps one source column to an optional target column name; the source name is required and cannot
 * change once the object is built.
 */
using System;
using System.Runtime.Serialization;

namespace SelviZa.Stelvio.Core.Replication
{
    [DataContract(Namespace = "stelvio")]
    public class QueryField
    {
        public QueryField(string sourceName)
        {
            // Empty or whitespace-only source names are rejected at construction.
            if (string.IsNullOrWhiteSpace(sourceName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", "sourceName");
            }

            SourceName = sourceName;
        }

        [DataMember]
        public string SourceName { get; }

        [DataMember]
        public string TargetName { get; set; }
    }
}
