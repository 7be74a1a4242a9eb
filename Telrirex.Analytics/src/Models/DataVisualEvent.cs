using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Analytics event model for DataVisual's usage
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class DataVisualEvent : EventModelBase
    {
        /// <summary>
        /// Gets or sets the DataVisualType representation for the type of the DataVisual
        /// </summary>
        [DataMember]
        public byte Type { get; set; }

        /// <summary>
        /// Gets or sets Guid for a refresh
        /// </summary>
        [DataMember]
        public Guid RefreshId { get; set; }

        /// <summary>
        /// Gets or sets the member count of the DataSource, if any
        /// </summary>
        [DataMember]
        public int MemberCount { get; set; }

        /// <summary>
        /// A Analytics event (<see cref="EventModelBase"/>) that indicates the DataVisual's anonymous usage
        /// </summary>
        /// <param name="refreshId">RefreshId of the parent refresh for this DataVisual</param>
        /// <param name="visualType">Type of DataVisual</param>
        /// <param name="memberCount">Member count of the DataSource, if any</param>
        public DataVisualEvent(Guid refreshId, byte visualType, int memberCount) : base(EventType.DataVisual)
        {
            // RefreshId ties this visual to its parent refresh; it has no session id and is
            // grouped by refresh instead.
            RefreshId = refreshId;
            Type = visualType;
            // MemberCount is zero when there is no data source.
            MemberCount = memberCount;
        }
    }
}
