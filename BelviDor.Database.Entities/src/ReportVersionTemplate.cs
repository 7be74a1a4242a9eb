/*
 * Stores two template byte arrays for one report version, keyed by that version's long id.
 */
namespace BelviDor.Database.Entities
{
    public class ReportVersionTemplate
    {
        public long ReportVersionId { get; set; }

        public byte[] Template { get; set; }

        public byte[] NimbusTemplate { get; set; }

        public virtual ReportVersionEntity ReportVersionEntity { get; set; }
    }
}
