/*
 * Describes one sheet of a report: its name, an optional sheet-level replicator, lists of row and
 * column replicators, function cells, two optional cells that mark invalid replicator regions, and
 * display flags. Equality checks every serialized member and compares the lists in order. The hash
 * draws on the same members.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;
using GartaDex;

namespace PririNor.Models
{
    /// <summary>
    /// Registered so that function cells in TableCells that are really replicators can be written
    /// and read.
    /// </summary>
    [DataContract(Namespace = NimbusConstants.XmlNameSpace, Name = "SheetModel")]
    [KnownType(typeof (ReplicatorModel))]
    [Obfuscation(Exclude = true)]
	internal class SheetModel : IExtensibleDataObject
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public ReplicatorModel SheetReplicator { get; set; }

        /// <summary>
        /// Like the other collections here, the private field is the serialized member and the
        /// getter creates it on first use, because a field absent from the XML stays null.
        /// </summary>
        [DataMember]
        private Collection<ReplicatorModel> myRowReplicators;
        public Collection<ReplicatorModel> RowReplicators { get { return myRowReplicators ?? (myRowReplicators = new Collection<ReplicatorModel>()); } }

        [DataMember]
        private Collection<ReplicatorModel> myColumnReplicators;
        public Collection<ReplicatorModel> ColumnReplicators { get { return myColumnReplicators ?? (myColumnReplicators = new Collection<ReplicatorModel>()); } }

        [DataMember] private Collection<FunctionModel> myTableCells;
        public Collection<FunctionModel> TableCells { get { return myTableCells ?? (myTableCells = new Collection<FunctionModel>()); } }

        [DataMember]
        public CellModel InvalidRowReplicatorRegionCell { get; set; }
        [DataMember]
        public CellModel InvalidColumnReplicatorRegionCell { get; set; }

		[DataMember]
		public bool IsDashboardMode { get; set; }
		[DataMember]
		public bool IsHidden { get; set; }
		[DataMember]
		public bool ConditionalHideRows { get; set; }
		[DataMember]
		public bool ConditionalHideColumns { get; set; }
		[DataMember]
		public bool ContainsJetFunctions { get; set; }

		#region IExtensibleDataObject Members

		public ExtensionDataObject ExtensionData { get; set; }

		#endregion

		#region Equality members

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) return false;
			
			var other = (SheetModel)obj;

            if (!Name.IsEquivalentTo(other.Name)) return false;

            // A non-null replicator delegates to its own Equals, which rejects a null on the other
            // side, and the next line handles this side being null. The same pair of checks guards
            // both invalid-region cells.
            if (SheetReplicator != null && !SheetReplicator.Equals(other.SheetReplicator)) return false;
            if (SheetReplicator == null && other.SheetReplicator != null) return false;

            // Order matters: the same replicators listed in a different order make the sheets
            // unequal.
            if (!RowReplicators.SequenceEqual(other.RowReplicators)) return false;
            if (!ColumnReplicators.SequenceEqual(other.ColumnReplicators)) return false;
            if (!TableCells.SequenceEqual(other.TableCells)) return false;

            if (InvalidRowReplicatorRegionCell != null && !InvalidRowReplicatorRegionCell.Equals(other.InvalidRowReplicatorRegionCell)) return false;
            if (InvalidRowReplicatorRegionCell == null && other.InvalidRowReplicatorRegionCell != null) return false;
            if (InvalidColumnReplicatorRegionCell != null && !InvalidColumnReplicatorRegionCell.Equals(other.InvalidColumnReplicatorRegionCell)) return false;
            if (InvalidColumnReplicatorRegionCell == null && other.InvalidColumnReplicatorRegionCell != null) return false;

            if (IsDashboardMode != other.IsDashboardMode) return false;
			if (IsHidden != other.IsHidden) return false;
			if (ConditionalHideRows != other.ConditionalHideRows) return false;
			if (ConditionalHideColumns != other.ConditionalHideColumns) return false;
			if (ContainsJetFunctions != other.ContainsJetFunctions) return false;

            return true;
		}

		public override int GetHashCode()
        {
            // Scalars and optional members are added, with null counting as 0, and list items are
            // XORed in. For example, a sheet with only a name and all flags false hashes to the
            // lower-cased name's hash, since false hashes to 0 and true to 1.
            int hashCode = Name.ToLower().GetHashCode() + IsDashboardMode.GetHashCode();
            hashCode += (SheetReplicator == null ? 0 : SheetReplicator.GetHashCode());
            RowReplicators.ForEach(r => hashCode ^= r.GetHashCode());
            ColumnReplicators.ForEach(r => hashCode ^= r.GetHashCode());
            TableCells.ForEach(t => hashCode ^= t.GetHashCode());
            hashCode += (InvalidRowReplicatorRegionCell == null ? 0 : InvalidRowReplicatorRegionCell.GetHashCode());
            hashCode += (InvalidColumnReplicatorRegionCell == null ? 0 : InvalidColumnReplicatorRegionCell.GetHashCode());
            hashCode += IsHidden.GetHashCode();
			hashCode += ConditionalHideRows.GetHashCode();
			hashCode += ConditionalHideColumns.GetHashCode();
			hashCode += ContainsJetFunctions.GetHashCode();

			return hashCode;
		}
		
		#endregion
	}
}
