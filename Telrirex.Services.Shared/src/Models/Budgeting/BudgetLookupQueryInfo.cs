/*
 * Query description for looking up budget dimension data. It adds a lookup type and a dimension
 * name to BudgetQueryInfo, and compares and hashes the base part plus these two members.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models.Budgeting
{
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "BudgetLookupQueryInfo", Namespace = CommonConstants.DataContractNamespace)]
    internal class BudgetLookupQueryInfo : BudgetQueryInfo
    {
        [DataMember]
        public BudgetLookupQueryType QueryType { get; set; }
        [DataMember]
        public string Dimension { get; set; }

        public override bool Equals(object obj)
        {
            if(obj is null || GetType() != obj.GetType()) {
                return false;
            }

            var other = (BudgetLookupQueryInfo)obj;

            if(!base.Equals(other)) {
                return false;
            }

            if(QueryType != other.QueryType) {
                return false;
            }

            // Budget is inherited and is compared only when it is non-null on this side.
            if(Budget != null && !Budget.Equals(other.Budget)) {
                return false;
            }

            // Dimension must be null on both sides or equal by ordinal comparison.
            if((Dimension is null) ^ (other.Dimension is null)) {
                return false;
            }
            if(Dimension != null && !Dimension.Equals(other.Dimension)) {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // The leading 0 leaves the XOR unchanged, and a null Dimension adds nothing.
            return 0 ^ base.GetHashCode() ^ QueryType.GetHashCode() ^ (Dimension != null ? Dimension.GetHashCode() : 0);
        }
    }
}
