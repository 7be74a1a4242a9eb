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
        CubeValue,

        // Actions of the data browsers: table drags that only copy a data source, company or
        // journal, and the query actions of the newer browser.
        DuplicateDataSource,
        DuplicateCompany,
        MirrorJournalsAndSpecialDocs,
        QueryBuilder,
        DimensionQuery,
        MultidimensionalTopQuery,
        DrilldownSelected,
        ListQuery
    }
}
