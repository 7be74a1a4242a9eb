/*
 * Describes one user-facing report option: an id, a title and tooltip, the cells its value and
 * lookup come from, and its current value. Assigning CurrentValue raises HasChanged. The
 * constructor and the serializer fill the field directly, so a newly built or newly read option
 * starts out unchanged.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace PririNor.Models
{
    /// <summary>
    /// ValueCell and LookupCell are typed CellModel but may hold function or replicator models, and
    /// the serializer has to be told about those types.
    /// </summary>
    [DataContract(Namespace = NimbusConstants.XmlNameSpace, Name = "ReportOptionModel")]
    [KnownType(typeof (FunctionModel))]
    [KnownType(typeof (ReplicatorModel))]
    [Obfuscation(Exclude = true)]
    internal class ReportOptionModel
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Title { get; private set; }
        [DataMember]
        public string Tooltip { get; private set; }

        [DataMember]
        public bool IsDataSource { get; set; }

        [DataMember]
        public CellModel ValueCell { get; private set; }

        [DataMember]
        public CellModel LookupCell { get; private set; }

        [DataMember] private object myCurrentValue;
        public object CurrentValue
        {
            get { return myCurrentValue; }
            set
            {
                // The null-conditional gives null when nothing is stored, so any assignment over
                // null counts as a change, even null. With 5 stored, assigning 5 leaves HasChanged
                // false.
                if (myCurrentValue?.Equals(value) != true) {
                    myCurrentValue = value;
                    HasChanged = true;
                }
            }
        }

        [DataMember]
        public bool IsVolatile { get; set; }

        public bool HasChanged { get; private set; }

        public ReportOptionModel(Guid id, string title, string tooltip, bool isDataSource, CellModel valueCell, CellModel lookupCell, object currentValue)
        {
            Id = id;
            Title = title;
            Tooltip = tooltip;
            IsDataSource = isDataSource;
            ValueCell = valueCell;
            LookupCell = lookupCell;
            myCurrentValue = currentValue;
        }

		/// <summary>
		/// CurrentValue and HasChanged are ignored, so two options with the same definition are
		/// equal whatever their current values.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) 
			    return false;

			var other = (ReportOptionModel) obj;

            if (Id != other.Id) return false;
            if (Title != other.Title) return false;
		    if (Tooltip != other.Tooltip) return false;

		    // A null cell equals only a null cell. A non-null cell delegates to CellModel.Equals,
		    // which returns false for null.
		    if (ValueCell == null && other.ValueCell != null) return false;
		    if (ValueCell != null && !ValueCell.Equals(other.ValueCell)) return false;

		    if (LookupCell == null && other.LookupCell != null) return false;
		    if (LookupCell != null && !LookupCell.Equals(other.LookupCell)) return false;

		    if (IsDataSource != other.IsDataSource) return false;
		    if (IsVolatile != other.IsVolatile) return false;

		    return true;
		}

		public override int GetHashCode()
	    {
	        return Id.GetHashCode()
               + IsDataSource.GetHashCode()
                + (Title == null ? 0 : Title.GetHashCode())
                + (Tooltip == null ? 0 : Tooltip.GetHashCode())
                + (ValueCell == null ? 0 : ValueCell.GetHashCode())
                + (LookupCell == null ? 0 : LookupCell.GetHashCode())
                + IsDataSource.GetHashCode()
                + IsVolatile.GetHashCode();
        }
    }
}
