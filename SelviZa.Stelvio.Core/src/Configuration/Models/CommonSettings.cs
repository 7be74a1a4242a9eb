/*
 * Data-contract settings model with one dev-mode flag, plus a shared comparer that treats two
 * instances as equal when their runtime types match and their flags agree.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using System.Runtime.Serialization;

namespace SelviZa.Stelvio.Core.Configuration.Models
{
    [DataContract(Namespace = Constants.NAMESPACE)]
    public class CommonSettings
    {
        private sealed class CommonSettingsEqualityComparer : IEqualityComparer<CommonSettings>
        {
            public bool Equals(CommonSettings x, CommonSettings y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                // The exact runtime type check means a subclass instance never equals a base
                // instance, even when both flags match.
                if (x.GetType() != y.GetType()) return false;
                return x.IsDevMode == y.IsDevMode;
            }

            public int GetHashCode(CommonSettings obj)
            {
                return obj.IsDevMode.GetHashCode();
            }
        }

        public static IEqualityComparer<CommonSettings> Comparer { get; } = new CommonSettingsEqualityComparer();

        [DataMember]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsDevMode { get; set; }
    }
}
