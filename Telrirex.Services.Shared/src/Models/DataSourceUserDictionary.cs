/*
 * Maps each data source to its identities. Keys match by DataSourceSettings.Id, so adding a second
 * key with the same Id throws.
 */
using System.Collections.Generic;

namespace Telrirex.Services.Shared.Models
{
    internal class DataSourceUserDictionary : Dictionary<DataSourceSettings, IdentityCollection>
    {
        public new void Add(DataSourceSettings settings, IdentityCollection identities)
        {
            base.Add(settings, identities);
        }
    }
}
