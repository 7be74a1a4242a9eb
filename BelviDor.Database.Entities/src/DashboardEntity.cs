/*
 * Describes a dashboard bound to one data source: its size, filters, theme, image, sharing flag
 * and version, an optional locking user, and the groups, users and pages linked to it. It
 * implements ISearchResult<long> with a long Id.
 */
namespace BelviDor.Database.Entities
{
    using System;
    using System.Collections.Generic;
    using Telrirex.Services.Shared.Models;

    public class DashboardEntity : ISearchResult<long>
    {
        public DashboardEntity()
        {
            // A bool already defaults to false, so this line only makes the starting value
            // explicit.
            UpdateDataSourceRequired = false;
            // The collections start empty, so links can be added to a new dashboard before it is
            // saved.
            this.Groups = new HashSet<GroupEntity>();
            this.Users = new HashSet<UserEntity>();
            this.Pages = new HashSet<DashboardPageEntity>();
        }

        public long Id { get; set; }
        public long DataSourceId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Cube { get; set; }
        /// <summary>
        /// Null when no user holds the lock; LockingUser is the matching navigation.
        /// </summary>
        public Nullable<long> LockingUserId { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public string Filters { get; set; }
        public string Theme { get; set; }
        /// <summary>
        /// The image is held as a string, not as a byte array.
        /// </summary>
        public string ImageBytes { get; set; }
        public DateTime ModifiedDate { get; set; }
        public bool IsShared { get; set; }
        public string Version { get; set; }
        public bool UpdateDataSourceRequired { get; set; }
        public Nullable<int> GridSize { get; set; }
        public virtual DataSource DataSource { get; set; }
        public virtual UserEntity LockingUser { get; set; }
        public virtual ICollection<GroupEntity> Groups { get; set; }
        public virtual ICollection<UserEntity> Users { get; set; }
        public virtual ICollection<DashboardPageEntity> Pages { get; set; }
    }
}
