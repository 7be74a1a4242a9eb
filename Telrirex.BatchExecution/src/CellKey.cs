using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Telrirex.Data;
using GartaDex;

namespace Telrirex.BatchExecution
{
    /// <summary>
    /// Describes an Excel cell.
    /// </summary>
    [DebuggerDisplay("CellKey: {SheetName} ({Row}, {Column})")]
    internal class CellKey
    {
        #region Member variables

        // Key dictionary to be able to use reference equality for keys (costs time in finding one though)
        static LargeDictionary<string, CellKey> myKeys;

        #endregion // Member variables


        #region Properties

        /// <summary>
        /// Gets the sheet this cell resides on.
        /// </summary>
        public string SheetName { get; }

        /// <summary>
        /// Gets the one-based row number.
        /// </summary>
        public int Row { get; }

        /// <summary>
        /// Gets the one-based column number.
        /// </summary>
        public int Column { get; }


        // Key store
        static LargeDictionary<string, CellKey> Keys => myKeys ?? (myKeys = new LargeDictionary<string, CellKey>());

        // Hash code
        private int HashCode { get; }

        #endregion // Properties


        #region Constructors

        /// <summary>
        /// The hash comes from the upper-cased address, so it matches the key under which the
        /// instance is cached.
        /// </summary>
        private CellKey(string sheetName, int row, int column, string address)
        {
            SheetName = sheetName;
            Row = row;
            Column = column;
            HashCode = address.GetHashCode();
        }


        public static CellKey Create(string sheetName, int row, int column)
        {
            if (string.IsNullOrEmpty(sheetName))
                throw new ArgumentNullException(nameof(sheetName));
            // Rows are limited to 1..1048576 and columns to 1..16384, one-based.
            if (row < 1 || row > 1048576)
                throw new ArgumentOutOfRangeException(nameof(row));
            if (column < 1 || column > 16384)
                throw new ArgumentOutOfRangeException(nameof(column));

            // The key text upper-cases the sheet name, so "Sheet1" and "SHEET1" share one
            // instance, and SheetName keeps the casing of the first call. Example: ("Data", 3, 2)
            // gives "DATA!R3C2".
            StringBuilder address = new StringBuilder(sheetName.ToUpper()).Append("!R").Append(row).Append("C").Append(column);
            string addressString = address.ToString();
            // Avoid locking, because we only have readonly objects here
            if (Keys.TryGetValue(addressString, out CellKey key))
                return key;
            // With no lock, two threads missing on the same address can both build a key, and the
            // result then depends on what LargeDictionary.Add does with a duplicate.
            key = new CellKey(sheetName, row, column, addressString);
            Keys.Add(addressString, key);
            return key;
        }

        #endregion // Constructors


        #region Object interface

        /// <summary>
        /// Equality is by reference. This holds only because Create hands out one cached instance
        /// per address and the constructor is private.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return HashCode;
        }

        #endregion // Object interface
    }
}
