/*
 * Base event data holding the affected TelrirexWorkbook; subclasses such as
 * WorkbookClosingEventArgs pass it through the public constructor.
 */
using Telrirex.Excel.Shared.Interfaces;
using System;

namespace Telrirex.Excel
{
    internal class WorkbookEventArgs : EventArgs
    {
        public TelrirexWorkbook Workbook { get; }

        public WorkbookEventArgs(TelrirexWorkbook workbook) : this()
        {
            Workbook = workbook;
        }

        private WorkbookEventArgs() { }
    }
}
