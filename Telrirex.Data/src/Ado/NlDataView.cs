/*
 * A data-contract-serializable view holding an Id, set only at construction, and an editable
 * Description, with equality over both.
 */
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Data.Ado
{
	[DataContract]
    internal class NlDataView
	{
        [DataMember]
        public string Id { get; private set; }
        [DataMember]
        public string Description { get; set; }

        public NlDataView(string id)
        {
            Id = id;
        }

        public override bool Equals(object obj)
        {
            // Runtime types must match exactly, so an instance of a derived type never equals an
            // instance of this type.
            if(obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var d = (NlDataView)obj;
            return Id.IsEquivalentTo(d.Id) &&
                Description.IsEquivalentTo(d.Description);
        }

        public override int GetHashCode()
        {
            // A null Description contributes zero to the hash.
            return 0 ^ Id.GetHashCode()
                ^ (Description != null ? Description.GetHashCode() : 0);
        }
	}
}
