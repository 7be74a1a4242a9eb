using System;
using GartaDex;

namespace Telrirex.Excel.Shared.Interfaces
{
    /// <summary>
    /// Must be disposed after use.
    /// </summary>
    internal interface IJetNamedRange : IDisposable
    {
        /// <summary>
        /// Gets the range.
        /// </summary>
        IJetRange Range { get; }
        
        /// <summary>
        /// Gets the named range address mode ( ex. RC,
        /// relative, etc )
        /// </summary>
        AddressMode AddressMode { get; }

        /// <summary>
        /// Gets the name of the range.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Attempts to set the refersTo.
        /// </summary>
        /// <returns> returns <see langword="true"/> if setter is successful; otherwise, <see langword="false"/>.</returns>
        bool TrySetRange(string address);
    }
}
