using GartaDex;
using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Analytics event model for users converting the legacy .ssr files into .xlsx files for a given conversion result
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class ConversionEvent : EventModelBase, ISessionEvent
    {
        /// <summary>
        /// Gets or sets the total duration of the conversion action
        /// </summary>
        [DataMember]
        public int Duration { get; set; }

        /// <summary>
        /// Gets or sets the result of the conversion action
        /// </summary>
        [DataMember]
        public byte ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the additional context of the conversion action (such as error context for failed conversions)
        /// </summary>
        [DataMember]
        public string AdditionalContext { get; set; }

        /// <summary>
        /// Gets or sets the Guid for the user session
        /// </summary>
        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// A Analytics event (<see cref="EventModelBase"/>) that indicates a conversion action consumed to convert .ssr files to .xlsx report templates
        /// </summary>
        /// <param name="duration">Duration of the conversion action</param>
        /// <param name="errorCode">Byte representation of the error code for the conversion action</param>
        public ConversionEvent(int duration, byte errorCode, string additionalContext = null) : base(EventType.Conversion)
        {
            // Duration carries no unit here; callers must stay consistent so reports remain
            // comparable.
            Duration = duration;
            // ErrorCode is a caller-defined byte result for the conversion.
            ErrorCode = errorCode;
            // AdditionalContext defaults to null for successful conversions and serializes as a
            // null field.
            AdditionalContext = additionalContext;
        }
    }
}
