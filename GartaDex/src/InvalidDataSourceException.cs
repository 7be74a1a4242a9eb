/*
 * Exception carrying a data source name, used both as the base message argument and as a Data
 * entry under DataSourceName for the property of that name.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidDataSourceException : BelroTiaException
    {
        private const string DataSourceNameKey = "DataSourceName";

        public string DataSourceName => (string)Data[DataSourceNameKey];

        /// <summary>
        /// Chains with a null inner exception so that only the two-argument constructor writes the
        /// Data entry.
        /// </summary>
        public InvalidDataSourceException( string dataSourceName ) : this( dataSourceName, null )
        {
        }

        public InvalidDataSourceException( string dataSourceName, Exception inner ) :
            base( dataSourceName, inner )
        {
            // Set after the base call; a null name is kept, and DataSourceName then returns null.
            this.Data[DataSourceNameKey] = dataSourceName;
        }

        protected InvalidDataSourceException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
