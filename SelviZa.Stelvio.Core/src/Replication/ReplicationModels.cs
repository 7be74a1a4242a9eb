using System;
using System.Runtime.Serialization;

namespace SelviZa.Stelvio.Core.Replication
{
    /// <summary>
    /// A command run against the target after a task, e.g. a user's post-load script.
    /// </summary>
    [DataContract(Namespace = "stelvio")]
    public class CommandScript
    {
        [DataMember]
        public string Script { get; set; }

        [DataMember]
        public CommandScriptType Type { get; set; }
    }

    /// <summary>
    /// Layout of a delimited data file handed over in DataMode.Files.
    /// </summary>
    public class DataFileConfiguration
    {
        public string FieldDelimiter { get; set; } = ",";
        public string FieldQuotationCharacter { get; set; } = "\"";
        public bool HasHeader { get; set; }
    }

    /// <summary>
    /// Raised around opening the data of a query; carries the query being opened.
    /// </summary>
    public class DataOpenEventArgs : EventArgs
    {
        public DataOpenEventArgs(Query query)
        {
            Query = query;
        }

        public Query Query { get; }
    }

    /// <summary>
    /// How a source reports deleted records of a table, and the data that lists them.
    /// </summary>
    public class DeletedRecordsInfo
    {
        public enum RecordType
        {
            None,
            PrimaryKeys,
            FullRecords
        }

        public IData Data { get; set; }
        public RecordType Type { get; set; }
    }

    /// <summary>
    /// Outcome of validating one field of a query against the source table.
    /// </summary>
    public class FieldValidation
    {
        public string FieldName { get; set; }
        public bool IsValid { get; set; }
        public string Message { get; set; }
    }
}
