/*
 * Entity Framework 6 context that exposes each analytics entity type as a DbSet for querying and
 * change tracking. Its model comes from a database-first mapping named in configuration, not from
 * these classes. Each property covers one entity type from this folder, and both staging and final
 * tables go through the same context.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace Telrirex.Analytics.Entities
{
	public partial class JetAnalyticsEntities : DbContext
	{
		/// <summary>
		/// The "name=" form makes EF look up the entry only in the application config file, so a
		/// missing entry throws instead of falling back to a database created by convention.
		/// </summary>
		public JetAnalyticsEntities()
			: base("name=JetAnalyticsEntities")
		{
		}

		/// <summary>
		/// EF calls this only when it has to build a Code First model, which happens when the
		/// connection string has no mapping metadata. Throwing here stops the context from quietly
		/// inferring a schema from the entity classes.
		/// </summary>
		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			throw new UnintentionalCodeFirstException();
		}

		public virtual DbSet<Click> Clicks { get; set; }
		public virtual DbSet<SystemInfo> SystemInformation { get; set; }
		public virtual DbSet<Function> Functions { get; set; }
		public virtual DbSet<Run> Runs { get; set; }
		public virtual DbSet<Window> Windows { get; set; }
		public virtual DbSet<Error> Errors { get; set; }
		public virtual DbSet<DataSource> DataSources { get; set; }
        public virtual DbSet<Setting> Settings { get; set; }
	    public virtual DbSet<BrowserInfo> BrowserInformation { get; set; }
        public virtual DbSet<CompatibilityReport> CompatibilityReports { get; set; }
	    public virtual DbSet<DataVisual> DataVisuals { get; set; }
	    public virtual DbSet<Refresh> Refreshes { get; set; }
	    public virtual DbSet<Session> Sessions { get; set; }
	    public virtual DbSet<ErrorSource> ErrorSources { get; set; }
	    public virtual DbSet<UserStaging> UserStagings { get; set; }
	    public virtual DbSet<User> Users { get; set; }
	    public virtual DbSet<UserStatus> UserStatus { get; set; }
	    public virtual DbSet<UserLicenseType> UserLicenseTypes { get; set; }
	    public virtual DbSet<SystemInfoStaging> SystemInfoStagings { get; set; }
	    public virtual DbSet<ErrorStaging> ErrorStagings { get; set; }
	    public virtual DbSet<Details> Details { get; set; }
	    public virtual DbSet<Conversion> Conversions { get; set; }
	    public virtual DbSet<SettingStaging> SettingStagings { get; set; }
	    public virtual DbSet<ReportOptionLookup> ReportOptionLookups { get; set; }
	    public virtual DbSet<DragDrop> DragDrops { get; set; }
	}
}
