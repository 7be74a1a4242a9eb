using GartaDex;
using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Analytics event model for the number of data sources added to a report/spreadsheet
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    internal class DataSourceEvent : EventModelBase, ISessionEvent
    {
        /// <summary>
        /// Gets or sets the DataSourceType representation for the type of the DataSource
        /// </summary>
        [DataMember]
        public byte Type { get; set; }

        /// <summary>
        /// Gets or sets the count of DataSources added of this type
        /// </summary>
        [DataMember]
        public int DataSourceCount { get; set; }

        /// <summary>
        /// Gets or sets the Guid for the user session
        /// </summary>
        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// A Analytics event (<see cref="EventModelBase"/>) that indicates the precense of new data sources in the specified type
        /// </summary>
        /// <param name="type">DataSourceType of the registered data sources</param>
        /// <param name="dataSourceCount">Number of DataSources being indicated by this event</param>
        public DataSourceEvent(DataSourceType type, int dataSourceCount) : base(EventType.DataSource)
        {
            // Convert.ToByte throws OverflowException if the enum's numeric value falls outside 0
            // to 255.
            Type = Convert.ToByte(type);
            // DataSourceCount is how many sources of this one type were added, not a running
            // total.
            DataSourceCount = dataSourceCount;
        }
    }
}
