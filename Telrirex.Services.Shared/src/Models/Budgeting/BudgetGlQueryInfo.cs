/*
 * Query description for general-ledger budget data. It extends BudgetQueryInfo with a query type,
 * an account filter, a date range, a switch that includes unapproved entries, and dimension
 * filters. Equals first requires the base part to match and then compares each added member in
 * turn. GetHashCode combines the base hash with the same members.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Budgeting
{
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "BudgetGLQueryInfo", Namespace = CommonConstants.DataContractNamespace)]
    internal class BudgetGLQueryInfo : BudgetQueryInfo
    {
        [DataMember]
        public BudgetGLQueryType QueryType { get; set; }
        [DataMember]
        public string AccountNumberFilter { get; set; }
        [DataMember]
        public DateTime StartDate { get; set; }
        [DataMember]
        public DateTime EndDate { get; set; }
        [DataMember]
        public bool IncludeUnapproved { get; set; }
        [DataMember]
        public StringFilterPair[] DimensionFilters { get; set; }

        public override bool Equals(object obj)
        {
            if(obj is null || GetType() != obj.GetType()) {
                return false;
            }

            var other = (BudgetGLQueryInfo)obj;

            if(!base.Equals(other)) {
                return false;
            }

            if(QueryType != other.QueryType) {
                return false;
            }

            // Budget is inherited. It is compared only when this side has one, so a null Budget
            // here passes this check whatever the other side holds.
            if(Budget != null && !Budget.Equals(other.Budget)) {
                return false;
            }

            // The account filter must be null on both sides or equal by ordinal string comparison.
            if((AccountNumberFilter is null) ^ (other.AccountNumberFilter is null)) {
                return false;
            }
            if(AccountNumberFilter != null && !AccountNumberFilter.Equals(other.AccountNumberFilter)) {
                return false;
            }

            if(StartDate != other.StartDate) {
                return false;
            }

            if(EndDate != other.EndDate) {
                return false;
            }

            if(IncludeUnapproved != other.IncludeUnapproved) {
                return false;
            }

            if((DimensionFilters is null) ^ (other.DimensionFilters is null)) {
                return false;
            }
            // The arrays must be the same length and match position by position, so the same
            // filters in a different order are not equal.
            if(DimensionFilters != null && DimensionFilters.Length != other.DimensionFilters.Length) {
                return false;
            }

            // For each index, fails when only one of the pair is null or when a non-null filter
            // does not Equal its counterpart.
            if(DimensionFilters != null && DimensionFilters
                .Where((m, i) => (m is null) ^ (other.DimensionFilters[i] is null) || (m != null && !m.Equals(other.DimensionFilters[i])))
                .Any()) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// XORs the base hash with every member. The filter loop ignores order, and two equal
        /// filters cancel each other, so a pair of identical filters hashes the same as a null
        /// array.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 0;
            hashCode ^= base.GetHashCode();
            hashCode ^= QueryType.GetHashCode();
            hashCode ^= StartDate.GetHashCode();
            hashCode ^= EndDate.GetHashCode();
            hashCode ^= IncludeUnapproved.GetHashCode();
            hashCode ^= (AccountNumberFilter != null) ? AccountNumberFilter.GetHashCode() : 0;
            if(DimensionFilters != null) {
                foreach(var filter in DimensionFilters) {
                    hashCode ^= (filter != null) ? filter.GetHashCode() : 0;
                }
            }

            return hashCode;
        }
    }
}
