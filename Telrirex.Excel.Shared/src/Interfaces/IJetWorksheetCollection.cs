using System;
using GartaDex;

namespace Telrirex.Excel.Shared.Interfaces
{
    /// <summary>
    /// Worksheets in workbook order; the collection must be disposed.
    /// </summary>
    internal interface IJetWorksheetCollection : IDisposable, System.Collections.Generic.IEnumerable<IJetWorksheet>
    {
        /// <summary>
        /// Gets the sheet for the associated index
        /// </summary>
        IJetWorksheet this[int index] { get; }

        /// <summary>
        /// Gets the sheet for the associated sheet name
        /// </summary>
        IJetWorksheet this[string name] { get; }

        /// <summary>
        /// Number of sheets in the collection.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Adds a sheet before the first sheet in collection.
        /// </summary>
        /// <param name="hidden">Determines whether <paramref name="hidden"/> is hidden</param>
        /// <returns>The newly added sheet</returns>
        IJetWorksheet AddToFront(bool hidden = false);

        /// <summary>
        /// Adds a sheet to position of <paramref name="after"/>.  By default, adds as end of collection.
        /// </summary>
        /// <param name="after">Desired location of new sheet. A sheet of null indicates new sheet gets added to end of collection. Defaults to null.</param>
        /// <param name="hidden">Determines whether <paramref name="hidden"/> is hidden</param>
        /// <returns>The newly added sheet</returns>
        IJetWorksheet Add(IJetWorksheet after = null, bool hidden = false);

        /// <summary>
        /// Overload to support the previous use of the method.
        /// </summary>
        IJetWorksheet Add(bool hidden);

        /// <summary>
        /// Checks by name whether the sheet exists.
        /// </summary>
        bool Contains(string sheetName);
    }
}
