using System;
using GartaDex;

namespace Telrirex.Excel.Shared.Interfaces
{
    /// <summary>
    /// Represents a collection of ranges
    /// </summary>
    internal interface IJetNamedRangeCollection : IDisposable, System.Collections.Generic.IEnumerable<IJetNamedRange>
    {
        /// <summary>
        /// Gets the specified named range from the collection using the named range
        /// name.
        /// </summary>
        /// <param name="name">Case sensitive name of the named range.</param>
        IJetNamedRange this[string name] { get; }

        /// <summary>
        /// Gets the number of ranges in the collection.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Creates a workbook-level named range
        /// </summary>
        /// <param name="name">The name of the workbook named range</param>
        /// <param name="range">The range to be assigned</param>
        /// <param name="addressMode">The reference address mode.</param>
        void Add(string name, IJetRange range, AddressMode addressMode);

        /// <summary>
        /// Checks whether or not a named range exists.
        /// </summary>
        /// <param name="name">Named range name to check for existance.</param>
        /// <param name="sheetName">Optional sheet name to narrow down to worksheet.</param>
        /// <returns>true if range exists; otherwise false. </returns>
        bool Contains(string name, string sheetName = null);

        /// <summary>
        /// Deletes the named range.
        /// </summary>
        void Delete(string name);
    }
}
