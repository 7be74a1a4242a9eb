/*
 * Holds the raw output bytes of one report run, keyed by that run's long id.
 */
namespace BelviDor.Database.Entities
{
    public class ReportRunOutput
    {
        public long ReportRunId { get; set; }

        public byte[] Output { get; set; }

        public virtual ReportRun ReportRun { get; set; }
    }
}
