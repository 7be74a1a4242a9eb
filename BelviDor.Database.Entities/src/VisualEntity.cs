/*
 * Stores one visual on a dashboard page: a string id, model text and a type number.
 */
namespace BelviDor.Database.Entities
{
    public class VisualEntity
    {
        public string Id { get; set; }

        public string Model { get; set; }

        public int Type { get; set; }

        public string PageId { get; set; }

        public virtual DashboardPageEntity Page { get; set; }
    }
}
