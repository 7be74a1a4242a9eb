/*
 * Identifies the cell an argument comes from, optionally under a name, and whether special
 * characters in it are escaped. Two references are equal only when the cell, the escape flag and
 * the name all match. The hash code adds up the same three parts, so equal references hash alike.
 */
using System;
using System.Text;
using Telrirex.BatchExecution;

namespace Telrirex.BatchExecution
{
    internal class ArgumentReference
    {
        public CellKey Cell { get; private set; }

        public bool AreSpecialCharactersEscaped { get; set; }

        public string Name { get; private set; }

        /// <summary>
        /// Leaves Name null, so ToString falls back to the row and column text.
        /// </summary>
        public ArgumentReference(CellKey cell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }

            Cell = cell;
        }

        public ArgumentReference(string name, CellKey cell)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }

            Name = name;
            Cell = cell;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var ar = (ArgumentReference)obj;

            if (!Cell.Equals(ar.Cell))
            {
                return false;
            }

            if (AreSpecialCharactersEscaped != ar.AreSpecialCharactersEscaped)
            {
                return false;
            }

            // Null names match only each other: the XOR catches a null on one side only, and
            // string Equals compares the rest ordinally.
            if ((Name == null ^ ar.Name == null) ||
                (Name != null && !Name.Equals(ar.Name)))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return Cell.GetHashCode() + AreSpecialCharactersEscaped.GetHashCode() + (Name?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            if (Name != null)
            {
                return Name;
            }

            // Example: a cell at row 4, column 2 prints as "Row 4, Column 2".
            var result = new StringBuilder(string.Format("Row {0}, Column {1}", Cell.Row, Cell.Column));
            return result.ToString();
        }
    }
}
