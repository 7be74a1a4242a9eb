/*
 * Plain, mutable holder describing one primary-key column: its field, table and name, and an
 * optional key sequence.
 */
namespace SelviZa.Stelvio.Core.Replication
{
    public class PrimaryKeyField
    {
        public string FieldName { get; set; }
        public short? KeySequence { get; set; }
        public string Name { get; set; }
        public string TableName { get; set; }
    }
}
