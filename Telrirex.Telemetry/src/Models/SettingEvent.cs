/*
 * Carries one setting as a category, name and value event tagged EventType.Setting; only the
 * members marked DataMember are serialized. It is internal, so it can only be created inside this
 * assembly.
 */
using Telrirex.Services.Shared;
using System.Runtime.Serialization;

namespace Telrirex.Telemetry.Models
{
    [DataContract]
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class SettingEvent : EventModelBase
    {
        [DataMember]
        public string Category { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// The arguments are stored as given, with no check for null or empty strings.
        /// </summary>
        public SettingEvent(string category, string name, string value)
            : base(EventType.Setting)
        {
            Category = category;
            Name = name;
            Value = value;
        }
    }
}
