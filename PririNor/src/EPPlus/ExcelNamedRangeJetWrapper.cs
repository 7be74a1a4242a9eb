using System;
using Telrirex.Excel.Shared.Interfaces;
using GartaDex;
using OfficeOpenXml;

namespace PririNor.EPPlus
{
    /// <summary>
    /// Wrapper for implementing IJetNamedRange using official ExcelNamedRange directly.
    /// </summary>
    internal class ExcelNamedRangeJetWrapper : IJetNamedRange
    {
        private readonly ExcelNamedRange myNamedRange;

        public ExcelNamedRangeJetWrapper(ExcelNamedRange namedRange)
        {
            myNamedRange = namedRange ?? throw new ArgumentNullException(nameof(namedRange));
        }

        public IJetRange Range
        {
            get
            {
                // Return the worksheet range that this named range refers to
                // ExcelNamedRange.Worksheet gives us the worksheet, then we get the cells at the address
                var worksheet = myNamedRange.Worksheet;
                // Null is returned when the name has no worksheet or no address, so callers must
                // check the result before using it.
                if (worksheet != null && myNamedRange.Address != null)
                {
                    return new ExcelRangeJetWrapper(worksheet.Cells[myNamedRange.Address]);
                }
                return null;
            }
        }

        /// <summary>
        /// Every name reports the same fixed mode, whatever its definition.
        /// </summary>
        public AddressMode AddressMode => AddressMode.Absolute;

        public string Name => myNamedRange.Name;

        /// <summary>
        /// Any exception thrown by the address setter, such as one for an invalid address, becomes
        /// false instead of propagating.
        /// </summary>
        public bool TrySetRange(string address)
        {
            try
            {
                // Modify the existing named range's address to point to a new range
                myNamedRange.Address = address;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Nothing is released here, and the wrapped EPPlus name is not disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
