using System;
using System.Reflection;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// Event used to record every time data is requested from an IDataSourceProvider 
    /// (in other words, every time a TelrirexDataSource is used).
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    class DataSourceEvent : EventModelBase, ISessionEvent
    {
        [DataMember]
        public byte Type { get; set; }

        [DataMember]
        public int DataSourceCount { get; set; }

        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// DataSourceCount is the number of sources in use.
        /// </summary>
        public DataSourceEvent(DataSourceType type, int dataSourceCount)
            : base(EventType.DataSource)
        {
            // Convert.ToByte throws when the enum value is outside 0–255.
            Type = Convert.ToByte(type);
            DataSourceCount = dataSourceCount;
        }
    }
}
