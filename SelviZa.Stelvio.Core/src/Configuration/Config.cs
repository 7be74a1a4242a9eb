/*
 * Serializable configuration root holding two lists of settings, sources and targets, both empty
 * when created with new.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelviZa.Stelvio.Core.Configuration
{
    [DataContract(Namespace = "stelvio")]
    public class Config
    {
        [DataMember] public List<SettingsBase> Sources { get; set; } = new List<SettingsBase>();

        [DataMember] public List<SettingsBase> Targets { get; set; } = new List<SettingsBase>();
    }
}
