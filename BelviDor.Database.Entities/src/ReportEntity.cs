/*
 * Describes a report on one data source, with company, description, a global sharing flag and an
 * optional folder. It also holds its owner, scheduled tasks, versions, and the groups and users it
 * is shared with. It implements ISearchResult<Guid>.
 */
namespace BelviDor.Database.Entities
{
    using System;
    using System.Collections.Generic;
    using Telrirex.Services.Shared.Models;
    
    public class ReportEntity : ISearchResult<Guid>
    {
	    public ReportEntity()
	    {
		    // The four collections start empty, so tasks, versions and shares can be added to a
		    // new report before it is saved.
		    ScheduledTasks = new HashSet<ScheduledTaskEntity>();
			Versions = new HashSet<ReportVersionEntity>();
		    SharedGroups = new HashSet<GroupEntity>();
		    SharedUsers = new HashSet<UserEntity>();
		}
		
        public Guid Id { get; set; }
        public string Name { get; set; }
        public long DataSourceId { get; set; }
        public string Company { get; set; }
        public string Description { get; set; }
        public bool IsSharedGlobally { get; set; }
        /// <summary>
        /// A null value leaves the report outside any folder; Folder is the matching navigation.
        /// </summary>
        public Guid? FolderId { get; set; }
        public virtual DataSource DataSource { get; set; }
        public virtual ICollection<ScheduledTaskEntity> ScheduledTasks { get; set; }
        public virtual ICollection<ReportVersionEntity> Versions { get; set; }
        public virtual ICollection<GroupEntity> SharedGroups { get; set; }
        public virtual ICollection<UserEntity> SharedUsers { get; set; }
        public virtual UserEntity Owner { get; set; }
        public virtual FolderEntity Folder { get; set; }
    }
}
