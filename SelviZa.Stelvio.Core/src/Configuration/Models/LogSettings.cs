/*
 * Data-contract settings model with one log-file-sharing flag, plus a shared comparer that matches
 * instances of the same runtime type by that flag.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelviZa.Stelvio.Core.Configuration.Models
{
    [DataContract(Namespace = Constants.NAMESPACE)]
    public class LogSettings
    {
        private sealed class LogSettingsEqualityComparer : IEqualityComparer<LogSettings>
        {
            public bool Equals(LogSettings x, LogSettings y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;
                return x.IsLogFileSharingEnabled == y.IsLogFileSharingEnabled;
            }

            /// <summary>
            /// The hash uses only the flag, in step with Equals, so there are at most two distinct
            /// hash values.
            /// </summary>
            public int GetHashCode(LogSettings obj)
            {
                return obj.IsLogFileSharingEnabled.GetHashCode();
            }
        }

        public static IEqualityComparer<LogSettings> Comparer { get; } = new LogSettingsEqualityComparer();

        [DataMember]
        public bool IsLogFileSharingEnabled { get; set; } = true;
    }
}
