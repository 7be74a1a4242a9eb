/*
 * Base class for serialized settings. Every new instance gets a fresh Id made from a GUID in "N"
 * format, 32 hex digits without hyphens. Save, Load and PopulateMissingFields do nothing here and
 * only take effect where subclasses override them.
 */
namespace SelviZa.Stelvio.Core.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "stelvio")]
    public abstract class SettingsBase : IMapStore
    {
        protected SettingsBase()
        {
            Id = NewId();
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        public static string NewId() => Guid.NewGuid().ToString("N");

        public virtual void Save(IDictionary<string, string> map)
        {
        }

        public virtual void Load(IDictionary<string, string> map)
        {
        }

        /// <summary>
        /// Set empty for string and numeric type of properties
        /// </summary>
        public virtual void PopulateMissingFields()
        {
        }
    }
}
