/*
 * Adds a Region number and an ordered list of child replicators to a function cell, so replicators
 * form a tree that Equals compares recursively.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using GartaDex;

namespace PririNor.Models
{
	[DataContract(Namespace = NimbusConstants.XmlNameSpace, Name = "ReplicatorModel")]
	[Obfuscation(Exclude = true)]
	internal class ReplicatorModel : FunctionModel
	{
		[DataMember]
	    private Collection<ReplicatorModel> myChildReplicators;
        [DataMember]
        public int Region { get; set; }

	    /// <summary>
	    /// Created on first access, because the field stays null when it was absent from the XML
	    /// being read.
	    /// </summary>
	    public Collection<ReplicatorModel> ChildReplicators { get { return myChildReplicators ?? (myChildReplicators = new Collection<ReplicatorModel>()); } }
        
		#region Equality members

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) return false;

			var other = (ReplicatorModel) obj;

			if (!base.Equals(other)) return false;
			if (Region != other.Region) return false;
			if(!ChildReplicators.SequenceEqual(other.ChildReplicators)) return false;

			return true;
		}

		public override int GetHashCode()
		{
			int hashCode = base.GetHashCode() + Region.GetHashCode();
			// Children are XORed in, which ignores their order. This still agrees with Equals,
			// because SequenceEqual requires the same order.
			ChildReplicators.ForEach(r => hashCode ^= r.GetHashCode());

			return hashCode;
		}
		
		#endregion
	}
}
