using System.Reflection;

namespace Telrirex.Framework
{
    [Obfuscation(Exclude = true)]
    internal enum ActionTypes
    {
        Count,
        Sum,
        First,
        Rows,
        Columns,
        Sheets,
        CountUnique,
        Table,
        CubeValue
    }
}
