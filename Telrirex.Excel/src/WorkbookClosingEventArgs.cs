/*
 * Event data for a closing workbook, adding a Cancel flag fixed at construction and read-only
 * afterwards.
 */
namespace Telrirex.Excel
{
    internal class WorkbookClosingEventArgs : WorkbookEventArgs
    {
        public bool Cancel { get; }

        public WorkbookClosingEventArgs(TelrirexWorkbook workbook, bool cancel) : base(workbook)
        {
            Cancel = cancel;
        }
    }
}
