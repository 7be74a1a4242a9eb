/*
 * Declares progress reporting: plain messages, a context that can be set and cleared, and
 * statistics changed through an action on RunQueryStatistics.
 */
using SelviZa.Stelvio.Core.Configuration;
using System;

namespace SelviZa.Stelvio.Core.Replication
{
    public interface IReportProgress
    {
        void Report(string message);
        void SetContext(string context);
        void ClearContext();
        void UpdateStatistics(Action<RunQueryStatistics> updateStatisticsAction);
    }
}
