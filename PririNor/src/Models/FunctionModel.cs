/*
 * Extends a cell address with a numeric Id and a FunctionType. Equality and hashing cover the cell
 * plus Type and leave out Id and Optimized, and Optimized is not serialized.
 */
using System.Runtime.Serialization;
using System.Reflection;
using System;

namespace PririNor.Models
{
    [DataContract(Namespace = NimbusConstants.XmlNameSpace, Name = "FunctionModel")]
    [Obfuscation(Exclude = true)]
	internal class FunctionModel : CellModel
	{
	    [DataMember]
        public int Id { get; set; }

        [DataMember]
        public FunctionType Type { get; set; }

	    public bool Optimized { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;

            var other = (FunctionModel)obj;
            return base.Equals(other)
                && Type == other.Type;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() + Type.GetHashCode();
        }
	}
}
