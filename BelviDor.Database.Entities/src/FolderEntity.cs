/*
 * Represents a report folder. A folder can nest inside another through ParentId and ParentFolder,
 * and a null ParentId leaves it without a parent. It implements ISearchResult<Guid>.
 */
namespace BelviDor.Database.Entities
{
    using System;
    using System.Collections.Generic;
    using Telrirex.Services.Shared.Models;

    public class FolderEntity : ISearchResult<Guid>
    {
	    public FolderEntity()
	    {
		    Reports = new HashSet<ReportEntity>();
	    }

	    public Guid Id { get; set; }
	    public string Name { get; set; }
	    public Guid? ParentId { get; set; }
	    public virtual ICollection<ReportEntity> Reports { get; set; }
	    public virtual FolderEntity ParentFolder { get; set; }
	    public string Description { get; set; }
    }
}
