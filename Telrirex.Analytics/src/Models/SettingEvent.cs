using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Internal Analytics event model for users saving changes to a setting
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    internal class SettingEvent : EventModelBase, IUserEvent
    {

        /// <summary>
        /// Gets or sets the category that the "setting" type belongs to, if any
        /// </summary>
        [DataMember]
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the name of the setting
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the String reprsentation of the value of the setting
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the hash of the end product's user running the component being logged
        /// </summary>
        [DataMember]
        public Guid UserId { get; set; }

        /// <summary>
        /// A Analytics event (<see cref="EventModelBase"/>) that updates a setting in a .NET subsystem
        /// </summary>
        /// <param name="category">Category of the setting</param>
        /// <param name="name">Name of the setting</param>
        /// <param name="value">String representation of the value for the setting after the change</param>
        /// <param name="userId">Hash of the user changing the setting</param>
        public SettingEvent(string category, string name, string value, Guid userId) : base(EventType.Setting)
        {
            // Category may be null when the setting has none.
            Category = category;
            Name = name;
            // Value is the setting after the change, as a string.
            Value = value;
            // UserId identifies the user through IUserEvent rather than a session, so no session
            // id is attached.
            UserId = userId;
        }
    }
}
