/*
 * Exception that records a data source name. The name is passed to the base as the message
 * argument and is also stored in Data under a fixed key, and DataSourceName reads it back from
 * there.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class DataSourceDoesNotSupportGpGLException : BelroTiaException
    {
        private const string DataSourceNameKey = "DataSourceName";

        public string DataSourceName => (string)Data[DataSourceNameKey];

        /// <summary>
        /// Delegates with a null inner exception, so the Data entry is written in only one
        /// constructor.
        /// </summary>
        public DataSourceDoesNotSupportGpGLException( string dataSourceName ) : this( dataSourceName, (Exception)null )
        {
        }

        public DataSourceDoesNotSupportGpGLException( string dataSourceName, Exception inner ) : base( dataSourceName, inner )
        {
            // Stored as given; a null name makes DataSourceName return null.
            this.Data[DataSourceNameKey] = dataSourceName;
        }

        protected DataSourceDoesNotSupportGpGLException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
