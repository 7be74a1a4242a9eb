/*
 * Represents a data source by name, numeric type and sharing flag. It is the hub that many other
 * entities point to: settings, table details, drilldown views, favorites, groups, dashboards,
 * users, reports and budgets each hang off it as a collection.
 */
namespace BelviDor.Database.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class DataSource
    {
        /// <summary>
        /// All nine collections are created empty here, so a new data source can be filled or
        /// enumerated before it is saved without null checks. Once Entity Framework loads it, the
        /// virtual collections may be lazily loaded.
        /// </summary>
        public DataSource()
        {
            this.Settings = new HashSet<Setting>();
            this.TableDetails = new HashSet<TableDetail>();
            this.UserDrilldownViews = new HashSet<UserDrilldownView>();
            this.UserFavorites = new HashSet<UserFavorite>();
            this.Groups = new HashSet<GroupEntity>();
            this.Dashboards = new HashSet<DashboardEntity>();
            this.Users = new HashSet<UserEntity>();
            this.Reports = new HashSet<ReportEntity>();
            this.Budgets = new HashSet<BudgetEntity>();
        }

        public string Name { get; set; }
        /// <summary>
        /// A plain int with no enum in this code, so its meaning comes from the code that writes
        /// it.
        /// </summary>
        public int Type { get; set; }
        public long Id { get; set; }
        public bool IsShared { get; set; }
    
        public virtual ICollection<Setting> Settings { get; set; }
        public virtual ICollection<TableDetail> TableDetails { get; set; }
        public virtual ICollection<UserDrilldownView> UserDrilldownViews { get; set; }
        public virtual ICollection<UserFavorite> UserFavorites { get; set; }
        public virtual ICollection<GroupEntity> Groups { get; set; }
        public virtual ICollection<DashboardEntity> Dashboards { get; set; }
        public virtual ICollection<UserEntity> Users { get; set; }
        public virtual ICollection<ReportEntity> Reports { get; set; }
        public virtual ICollection<BudgetEntity> Budgets { get; set; }
    }
}
