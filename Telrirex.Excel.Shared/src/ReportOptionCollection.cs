using System;
using System.Collections.Generic;
using Telrirex.Excel.Shared.Interfaces;

namespace Telrirex.Excel
{
    /// <summary>
    /// One report option row of an options sheet: its title and the cells of its value, lookup and validation.
    /// </summary>
    internal class ReportOption
    {
        public int Row { get; set; }

        public string Title { get; set; }

        public string Tooltip { get; set; }

        public IJetRange ValueRange { get; set; }

        public IJetRange LookupRange { get; set; }

        public IJetRange ValidationRange { get; set; }

        public string InvalidMessage { get; set; }
    }

    /// <summary>
    /// The report options read from a sheet, with the (one-based) columns they were read from; 0 means no such column.
    /// </summary>
    internal class ReportOptionCollection : List<ReportOption>, IDisposable
    {
        public int TitleColumn { get; set; }

        public int ValueColumn { get; set; }

        public int LookupColumn { get; set; }

        public int TooltipColumn { get; set; }

        /// <summary>
        /// Releases the ranges of the options.
        /// </summary>
        public void Dispose()
        {
            foreach (ReportOption option in this)
            {
                option.ValueRange?.Dispose();
                option.LookupRange?.Dispose();
                option.ValidationRange?.Dispose();
            }
        }
    }

    /// <summary>
    /// The cells of a sheet that hold a picture function.
    /// </summary>
    internal class PictureCellCollection : List<IJetRange>
    {
    }
}
