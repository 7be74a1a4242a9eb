/*
 * Represents one page of a dashboard, keyed by a string Id, ordered by OrderId, and holding the
 * visuals placed on it.
 */
namespace BelviDor.Database.Entities
{
    using System.Collections.Generic;
    
    public class DashboardPageEntity
    {

	        public DashboardPageEntity()
	        {
		        // Starts empty, so visuals can be added to a new page at once.
		        this.Visuals = new HashSet<VisualEntity>();
	        }
	    
        public string Id { get; set; }
        public long DashboardId { get; set; }
        public string Name { get; set; }
        public long OrderId { get; set; }
    
        public virtual DashboardEntity Dashboard { get; set; }
        public virtual ICollection<VisualEntity> Visuals { get; set; }
    }
}
