/*
 * Describes a disposable table with a settable name and total-row flag, its ranges, and deletion.
 */
using System;

namespace Telrirex.Excel.Shared.Interfaces
{
    internal interface IJetListObject : IDisposable
    {
        bool HasTotalRow { get; set; }
        string Name { get; set; }
        IJetRange Range { get; }
        IJetRange HeaderRowRange { get; }
        IJetRange TotalRowRange { get; }

        void Delete();
    }
}
