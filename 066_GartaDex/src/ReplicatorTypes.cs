using System.Reflection;



namespace GartaDex
{
    [Obfuscation(Exclude = true)]
    enum ReplicatorTypes
    {
        None,
        Rows,
        Columns,
        Sheets
    }
}
