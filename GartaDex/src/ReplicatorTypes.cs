using System.Reflection;



namespace GartaDex
{
    [Obfuscation(Exclude = true)]
    enum ReplicatorTypes
    {
        None,
        Rows,
        Columns,
        Sheets,
        // A table replicator, which never takes a region.
        Table
    }
}
