using System;

namespace Telrirex.BatchExecution
{
    /// <summary>
    /// Describes a reference to a named function argument.
    /// </summary>
    internal class ArgumentReference
    {
        #region Properties

        /// <summary>
        /// Gets the cell key of this argument reference.
        /// </summary>
        public CellKey Cell { get; private set; }

        /// <summary>
        /// Gets whether special characters ([, { or whitespace) in sheetnames are escaped.
        /// </summary>
        public bool AreSpecialCharactersEscaped { get; set; }

        /// <summary>
        /// Gets the formula code name of this reference.
        /// </summary>
        /// <remarks>May be <c>null</c>.</remarks>
        public string Name { get; private set; }

        #endregion // Properties


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentReference"/> class.
        /// </summary>
        public ArgumentReference(CellKey cell)
        {
            // A null cell is rejected because Equals, GetHashCode and ToString all read Cell
            // without a null check.
            if (cell == null)
                throw new ArgumentNullException(nameof(cell));
            Cell = cell;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentReference"/> class.
        /// </summary>
        public ArgumentReference(string name, CellKey cell)
        {
            // Only this constructor sets Name, so a named reference always carries a non-null
            // name.
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            if (cell == null)
                throw new ArgumentNullException(nameof(cell));
            Name = name;
            Cell = cell;
        }

        #endregion // Constructors


        #region Object interface

        /// <summary>
        /// Two references are equal only if cell, escaping flag and name all match. A named
        /// reference never equals an unnamed one on the same cell.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            ArgumentReference other = (ArgumentReference)obj;
            if (!Cell.Equals(other.Cell))
                return false;
            if (AreSpecialCharactersEscaped != other.AreSpecialCharactersEscaped)
                return false;
            if ((Name == null) != (other.Name == null))
                return false;
            return Name == null || Name.Equals(other.Name);
        }

        public override int GetHashCode()
        {
            // Summing the parts keeps equal instances on equal hashes. Cell hashes by its address
            // text, so this stays stable across instances that share a CellKey.
            return Cell.GetHashCode() + AreSpecialCharactersEscaped.GetHashCode() + (Name?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            // A named reference prints only its name, so two references to different cells can
            // print the same text.
            if (Name != null)
                return Name;

            return new System.Text.StringBuilder($"Row {Cell.Row}, Column {Cell.Column}").ToString();
        }

        #endregion // Object interface
    }
}
