/*
 * Chooses where a report opens. The implicit values are ExcelOnline 0 and Excel 1.
 */
namespace BelviDor.Accounts.Core.DomainModels
{
    public enum OpenReportTarget
    {
        ExcelOnline,
        Excel
    }
}
