/*
 * Describes a user group with its domain, type, mail address, domain id and Uuid, a flag allowing
 * it to create data sources, and the data sources, dashboards, shared reports and web permissions
 * assigned to it.
 */
namespace BelviDor.Database.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class GroupEntity
    {
	    public GroupEntity()
	    {
		    // The four collections start empty, so links can be added to a new group before it is
		    // saved.
		    this.DataSources = new HashSet<DataSource>();
		    this.Dashboards = new HashSet<DashboardEntity>();
		    this.SharedReports = new HashSet<ReportEntity>();
		    this.GroupWebPermissions = new HashSet<GroupWebPermission>();
	    }

	    public long Id { get; set; }
        public string Name { get; set; }
        public string Domain { get; set; }
        public int Type { get; set; }
        public bool CanCreateDataSources { get; set; }
        public string EmailAddress { get; set; }
        public string DomainId { get; set; }
        public Guid Uuid { get; set; }

		public virtual ICollection<DataSource> DataSources { get; set; }
        public virtual ICollection<DashboardEntity> Dashboards { get; set; }
        public virtual ICollection<ReportEntity> SharedReports { get; set; }
		public virtual ICollection<GroupWebPermission> GroupWebPermissions { get; set; }
    }
}
