/*
 * Gives access to replication worksheets and each sheet's formula sheet of a chosen type.
 */
using Telrirex.Excel.Shared.Enums;

namespace Telrirex.Excel.Shared.Interfaces
{
    internal interface IExcelContext
    {
        IJetWorksheetCollection ReplicationWorksheets { get; }

        IJetWorksheet GetReplicationFormulaSheet(IJetWorksheet sheet, FormulaSheetType sheetType);
    }
}
