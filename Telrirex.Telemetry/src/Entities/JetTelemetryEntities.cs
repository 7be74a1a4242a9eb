/*
 * Defines the Entity Framework 6 context through which every telemetry entity table is read and
 * written. The model is expected to come from the metadata in the named connection string, not
 * from Code First.
 */
namespace Telrirex.Telemetry.Entities
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class JetTelemetryEntities : DbContext
    {
        /// <summary>
        /// The "name=" form makes Entity Framework require a connection string called
        /// JetTelemetryEntities in the application config and throw if it is absent, rather than
        /// inventing a database.
        /// </summary>
        public JetTelemetryEntities()
            : base("name=JetTelemetryEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Entity Framework calls this only when it builds the model by Code First, which
            // happens if the connection string lacks model metadata; throwing stops that so a
            // mismatched model is never used silently.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// DbContext fills these set properties when it is constructed; they are virtual so that
        /// tests can replace them.
        /// </summary>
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
