using System.Reflection;

namespace Telrirex.Framework
{
    [Obfuscation(Exclude = true)]
    internal enum ProgressType
    {
        Activity,
        CellAddress,
        Formula,
        SqlQuery,
        CurrentKey,
        RecordsMatched,
        RecordsScanned,
        // Shown by the Excel add-in (Telrirex) while a report calculates.
        Calculating
    }
}
