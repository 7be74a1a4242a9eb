/*
 * Stores one user's drilldown views for one data source as a single string.
 */
namespace BelviDor.Database.Entities
{
    public class UserDrilldownView
    {
        public long DataSourceId { get; set; }

        public long UserId { get; set; }

        public string DrilldownViews { get; set; }

        public virtual DataSource DataSource { get; set; }

        public virtual UserEntity User { get; set; }
    }
}
