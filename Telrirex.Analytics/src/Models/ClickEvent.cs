using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Analytics event model for events requiring click interaction
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class ClickEvent : EventModelBase, ISessionEvent
    {
        /// <summary>
        /// Gets or sets the name of the clicked button
        /// </summary>
        [DataMember]
        public string Button { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the click interaction included was a Ribbon button or Window command button
        /// </summary>
        [DataMember]
        public bool MainRibbon { get; set; }

        /// <summary>
        /// Gets or sets the Guid for the user session
        /// </summary>
        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// A Analytics event (<see cref="EventModelBase"/>) that indicates a basic click interaction
        /// </summary>
        /// <param name="button">Name of the button clicked</param>
        /// <param name="mainRibbon">Indicates if the click happened in the main or child local ribbon</param>
        public ClickEvent(string button, bool mainRibbon) : base(EventType.Click)
        {
            // SessionId is left empty here and assigned by the manager at send time when a session
            // is known.
            Button = button;
            // MainRibbon is sent as a byte, 1 for the main ribbon and 0 otherwise.
            MainRibbon = mainRibbon;
        }
    }
}
