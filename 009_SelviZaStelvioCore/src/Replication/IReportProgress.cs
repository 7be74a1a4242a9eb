using SelviZa.Stelvio.Core.Configuration;
using SelviZa.Stelvio.Core.Logging;
using SelviZa.Stelvio.Core.Remoting;
using System;

namespace SelviZa.Stelvio.Core.Replication
{
    public interface IReportProgress
    {
        void Report(string message);
        void SetContext(string context);
        void ClearContext();
        /// <summary>
        /// Statistics are changed through a callback rather than replaced with a new object.
        /// </summary>
        void UpdateStatistics(Action<RunQueryStatistics> updateStatisticsAction);
    }
}
