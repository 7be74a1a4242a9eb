using System.Reflection;
using System.Runtime.Serialization;

namespace PririNor.Models
{
    /// <summary>
    /// What a converted function cell does in the engine: replicate sheets, columns or rows, or
    /// expand as a table.
    /// </summary>
    [DataContract(Namespace = NimbusConstants.XmlNameSpace, Name = "FunctionType")]
    [Obfuscation(Exclude = true)]
    internal enum FunctionType
    {
        [EnumMember] SheetReplicator,
        [EnumMember] ColumnReplicator,
        [EnumMember] RowReplicator,
        [EnumMember] Table
    }
}
