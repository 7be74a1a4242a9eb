/*
 * Adapts an EPPlus ExcelTable to the IJetListObject interface by forwarding the name and total-row
 * flag to the table and wrapping cell ranges taken from its address. Header and total ranges are
 * cut from the address's start and end cells.
 */
namespace PririNor.EPPlus;

using System;
using Telrirex.Excel.Shared.Interfaces;
using OfficeOpenXml.Table;

internal class ExcelListObjectJetWrapper: IJetListObject, IDisposable
{
    public const int MaxNameLength = 255;

    private ExcelTable? myTable;
    private bool myDisposed;

    public ExcelListObjectJetWrapper(ExcelTable table)
    {
        myTable = table ?? throw new ArgumentNullException("table");
    }

    public bool HasTotalRow
    {
        get => myTable.ShowTotal;
        set => myTable.ShowTotal = value;
    }

    public string Name
    {
        get => myTable.Name;
        set => myTable.Name = value;
    }

    public IJetRange Range
    {
        get { return new ExcelRangeJetWrapper(myTable.WorkSheet.Cells[myTable.Address.Address]); }
    }

    public IJetRange HeaderRowRange
    {
        get
        {
            var sheet = myTable.WorkSheet;
            var range = myTable.Address;
            var start = range.Start;
            var end = range.End;
            // The header is the first row of the table address; for a table at B2:D10 this gives
            // B2:D2.
            return new ExcelRangeJetWrapper(sheet.Cells[start.Row, start.Column, start.Row, end.Column]);
        }
    }

    public IJetRange? TotalRowRange
    {
        get
        {
            // With totals shown, the total row is the address's last row, so B2:D10 gives B10:D10.
            if (!myTable.ShowTotal)
                return null;

            var sheet = myTable.WorkSheet;
            var range = myTable.Address;
            var start = range.Start;
            var end = range.End;
            return new ExcelRangeJetWrapper(sheet.Cells[end.Row, start.Column, end.Row, end.Column]);
        }
    }

    public void Delete()
    {
        // Removes the table by its current name; passing false leaves the cell contents in place.
        myTable.WorkSheet.Tables.Delete(myTable.Name, false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag turns repeated Dispose calls into no-ops.
        if (!myDisposed)
        {
            myTable = null;
            myDisposed = true;
        }
    }

    ~ExcelListObjectJetWrapper()
    {
        Dispose(false);
    }
}
