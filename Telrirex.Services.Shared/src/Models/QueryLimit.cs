/*
 * Extends a sort member with a row limit, a limit type and a flag for showing an other category.
 * It compares and hashes these together with the inherited sort state.
 */
namespace Telrirex.Services.Shared.Models
{
    #region Using Directives

    using System.Reflection;
    using System.Runtime.Serialization;

    #endregion

    [Obfuscation(Exclude = true)]
    [DataContract(Name = "QueryLimit", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class QueryLimit : SortMember
    {
        [DataMember(Name = "limit")]
        public int Limit { get; set; }

        [DataMember(Name = "limitType")]
        public QueryLimitType LimitType { get; set; }

        // true if other bucket should be included
        [DataMember(Name = "showOtherCategory")]
        public bool ShowOtherCategory { get; set; }

        /// <summary>
        /// Only another object of exactly this runtime type can compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var compare = (QueryLimit) obj;

            // The inherited sort state is checked first, and a mismatch there ends the comparison.
            if (!base.Equals(compare))
            {
                return false;
            }

            if (LimitType != compare.LimitType)
            {
                return false;
            }

            if (Limit != compare.Limit)
            {
                return false;
            }

            if (ShowOtherCategory != compare.ShowOtherCategory)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // The int Limit is XORed in directly as its own hash, so a limit of 5 contributes 5.
            return 0 ^ 
                base.GetHashCode() ^ 
                LimitType.GetHashCode() ^ 
                Limit ^ 
                ShowOtherCategory.GetHashCode();
        }

        
    }
}
