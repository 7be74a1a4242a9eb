/*
 * Extends a cube level filter with a relative date filter type, which is passed to the constructor
 * alongside the filter value. The type cannot be changed afterwards, and it takes part in equality
 * and hashing together with the inherited filter state.
 */
namespace Telrirex.Services.Shared.Models
{
    #region Using Directives

    using System;
    using System.Reflection;
    using System.Runtime.Serialization;

    #endregion

    [Obfuscation(Exclude = true)]
    [DataContract(Name = "RelativeDateFilter", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class RelativeDateFilter : CubeLevelFilter
    {
        public RelativeDateFilter(RelativeDateFilterType relativeDateFilterType, string value)
            :base(value)
        {
            this.RelativeDateFilterType = relativeDateFilterType;
        }

        [DataMember(Name = "relativeDateFilterType")]
        public RelativeDateFilterType RelativeDateFilterType { get; private set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var relativeDateFilter = (RelativeDateFilter) obj;
            // The base comparison runs first, and the filter type is checked only if that
            // comparison succeeds.
            return base.Equals(relativeDateFilter) && RelativeDateFilterType == relativeDateFilter.RelativeDateFilterType;
        }

        public override int GetHashCode()
        {
            return 0 ^ base.GetHashCode() ^ RelativeDateFilterType.GetHashCode();
        }
    }
}
