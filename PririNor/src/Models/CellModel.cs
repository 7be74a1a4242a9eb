/*
 * Identifies one worksheet cell by sheet name and 1-based row and column, as a data contract the
 * serializer can write and read back, with unknown XML members kept in ExtensionData. Equality
 * needs the exact same runtime type, so a derived model never equals a plain cell at the same
 * address.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;
using GartaDex;

namespace PririNor.Models
{
    [DataContract(Namespace = NimbusConstants.XmlNameSpace, Name = "CellModel")]
    [Obfuscation(Exclude = true)]
	internal class CellModel : IExtensibleDataObject
	{
	    [DataMember]
	    public string SheetName { get; set; }
		
        [DataMember]
	    public int Row { get; set; }

        [DataMember]
        public int Column { get; set; }
		
        public CellModel() {}

	    public CellModel(string sheetName, int row, int column)
	    {
	        if (String.IsNullOrEmpty(sheetName)) throw new ArgumentException("sheetName");
	        // Rows and columns start at 1, so zero or negative values are rejected here; setting
	        // the properties directly skips these checks.
	        if (row < 1) throw new ArgumentException("row");
            if (column < 1) throw new ArgumentException("column");

	        SheetName = sheetName;
            Row = row;
            Column = column;
	    }

		#region IExtensibleDataObject Members

	    public ExtensionDataObject ExtensionData { get; set; }

	    #endregion

	    public override bool Equals(object obj)
	    {
	        if (obj == null || GetType() != obj.GetType()) return false;

	        var other = (CellModel) obj;

            if (!SheetName.IsEquivalentTo(other.SheetName)) return false;

	        return Row == other.Row
                && Column == other.Column;
	    }

	    public override int GetHashCode()
	    {
	        // The sheet name is lower-cased before hashing. R2C3 and R3C2 on one sheet share a
	        // hash, and Equals still tells them apart.
	        return SheetName.ToLower().GetHashCode() + Row + Column;
	    }

	    public override string ToString()
	    {
	        return string.Format("'{0}'!R{1}C{2}", SheetName, Row, Column);
	    }
	}
}
