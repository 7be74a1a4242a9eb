using System;
using Telrirex.Services.Shared.Models;

namespace PririNor.Application
{
    /// <summary>
    /// What the report engine needs for one report: the workbook, its culture, data sources and
    /// default data source and company, the ids of its report options, and the caller's session.
    /// The service host and port let the engine call the service back for budget data.
    /// </summary>
    internal class NimbusApplicationArgs
    {
        public NimbusApplicationArgs(
            int cultureLcid,
            string dataSourceName,
            string company,
            DataSourceSettings[] dataSources,
            byte[] workbook,
            Guid reportId,
            Guid[] reportOptionIds,
            string pipeServerName,
            int pipeClientTimeout,
            Guid sessionId,
            bool ceipOptIn,
            Guid uuid,
            string serviceHost = null,
            int servicePort = -1,
            bool isBudgetingLicensed = false,
            string jetHubUri = null,
            bool refreshPivotTables = true)
        {
            CultureLcid = cultureLcid;
            DataSourceName = dataSourceName;
            Company = company;
            DataSources = dataSources ?? throw new ArgumentNullException(nameof(dataSources));
            Workbook = workbook ?? throw new ArgumentNullException(nameof(workbook));
            ReportId = reportId;
            ReportOptionIds = reportOptionIds;
            PipeServerName = pipeServerName;
            PipeClientTimeout = pipeClientTimeout;
            SessionId = sessionId;
            CeipOptIn = ceipOptIn;
            Uuid = uuid;
            ServiceHost = serviceHost;
            ServicePort = servicePort;
            IsBudgetingLicensed = isBudgetingLicensed;
            JetHubUri = jetHubUri;
            RefreshPivotTables = refreshPivotTables;
        }

        public int CultureLcid { get; }
        public string DataSourceName { get; }
        public string Company { get; }
        public DataSourceSettings[] DataSources { get; }
        public byte[] Workbook { get; }
        public Guid ReportId { get; }

        /// <summary>
        /// Ids given to the report options in their order in the workbook; null on a first conversion.
        /// </summary>
        public Guid[] ReportOptionIds { get; }

        /// <summary>
        /// Kept for callers; the engine runs inside the calling process.
        /// </summary>
        public string PipeServerName { get; }
        public int PipeClientTimeout { get; }

        public Guid SessionId { get; }
        public bool CeipOptIn { get; }
        public Guid Uuid { get; }
        public string ServiceHost { get; }
        public int ServicePort { get; }
        public bool IsBudgetingLicensed { get; }
        public string JetHubUri { get; }
        public bool RefreshPivotTables { get; }
    }
}
