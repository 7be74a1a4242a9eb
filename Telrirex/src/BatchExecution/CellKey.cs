/*
 * Interns cell addresses. Create checks the sheet name, row and column, builds an upper-cased
 * address string and returns the one instance stored for it in a static dictionary, adding it on
 * first use. Because every key for an address is the same object, Equals compares references and
 * the hash comes from the address string.
 */
using System;
using System.Diagnostics;
using System.Text;
using GartaDex;

namespace Telrirex.BatchExecution
{
    [DebuggerDisplay("CellKey: {SheetName} ({Row}, {Column})")]
    internal class CellKey
    {
        /// <summary>
        /// Nothing in this class removes entries, so each key created stays cached.
        /// </summary>
        private static LargeDictionary<string, CellKey> myKeys;

        public string SheetName { get; }

        public int Row { get; }

        public int Column { get; }

        private static LargeDictionary<string, CellKey> Keys => myKeys ?? (myKeys = new LargeDictionary<string, CellKey>());
        
        private int HashCode { get; }

        private CellKey(string sheetName, int row, int column, string address)
        {
            this.SheetName = sheetName;
            this.Row = row;
            this.Column = column;
            this.HashCode = address.GetHashCode();
        }

        public static CellKey Create(string sheetName, int row, int column)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentNullException("sheetName");
            }

            if (row < 1 || row > 1048576)
            {
                throw new ArgumentOutOfRangeException("row");
            }

            if (column < 1 || column > 16384)
            {
                throw new ArgumentOutOfRangeException("column");
            }

            // Sheet names are upper-cased, so "Data" and "DATA" map to one key, which keeps the
            // casing of whichever came first. Example: ("Data", 5, 2) gives "DATA!R5C2".
            var address = new StringBuilder(sheetName.ToUpper());
            address.Append("!R");
            address.Append(row);
            address.Append("C");
            address.Append(column);
            var addressString = address.ToString();

            if (Keys.TryGetValue(addressString, out CellKey existingKey))
            {
                return existingKey;
            }

            var key = new CellKey(sheetName, row, column, addressString);
            Keys.Add(addressString, key);
            return key;
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return this.HashCode;
        }
    }
}
