using System;

namespace Telrirex.Services.Shared.CustomContexts
{
    /// <summary>
    /// Client-side settings common to every data source. The client inspectors send them as
    /// request headers and record the service version read from each reply.
    /// </summary>
    internal abstract class ClientDataSourceContextBase : IDataSourceContext
    {
        /// <summary>
        /// Thrown by values that only a reply from the service can fill.
        /// </summary>
        protected const string ServiceContextNotSynchronizedMessage =
            "The service context has not been synchronized with a reply from the service yet.";

        public string DataSourceName { get; set; }

        public string DefaultCompany { get; set; }

        public string CurrentCompany { get; set; }

        public bool DisplayRecordCount { get; set; }

        public bool DisplayEmptyTables { get; set; }

        /// <summary>
        /// Set once a reply has filled the values that come from the service.
        /// </summary>
        public bool ServiceContextSynchronized { get; protected set; }

        /// <summary>
        /// Version of the service that sent the last reply; null when it sent none or an unreadable
        /// one.
        /// </summary>
        public Version ServiceVersion { get; private set; }

        public void UpdateServiceVersion(string serviceVersion)
        {
            ServiceVersion = Version.TryParse(serviceVersion, out var version) ? version : null;
        }
    }
}
