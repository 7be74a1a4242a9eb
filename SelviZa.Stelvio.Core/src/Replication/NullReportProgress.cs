/*
 * A do-nothing progress reporter: every call is accepted and ignored, so code can report progress
 * without checking whether anyone listens.
 */
namespace SelviZa.Stelvio.Core.Replication
{
    public class NullReportProgress : IReportProgress
    {
        public void ClearContext()
        {
        }

        public void Report(string message)
        {
        }

        public void SetContext(string context)
        {
        }

        public void UpdateStatistics(System.Action<RunQueryStatistics> updateStatisticsAction)
        {
        }
    }
}
