/*
 * An Entity Framework 6 context that exposes each database table as a DbSet, from data sources,
 * dashboards, reports and budgets to the QRTZ scheduler tables. The model comes from a
 * database-first mapping and is not built in code, because OnModelCreating throws. So the
 * connection string in use must carry that mapping metadata. Two constructors choose the
 * connection: one uses a named entry in the configuration file, the other uses a string passed in.
 * Only the second raises the command timeout.
 */
namespace BelviDor.Database.Entities
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    public class JetServiceEntities : DbContext
    {
        /// <summary>
        /// Looks up the connection string named JetServiceEntities in the application
        /// configuration. The command timeout keeps the provider default here.
        /// </summary>
        public JetServiceEntities()
            : base("name=JetServiceEntities")
        {
        }

        /// <summary>
        /// EF accepts either a full connection string or a name=… reference here.
        /// </summary>
        public JetServiceEntities(string connectionString)
            : base(connectionString) {
            // Gives each database command up to 180 seconds before it times out. Contexts built
            // with the parameterless constructor do not get this.
            Database.CommandTimeout = 180;
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // EF calls this only when it would build the model from code. Throwing
            // UnintentionalCodeFirstException stops that, so a connection string without the model
            // metadata fails here and does not quietly produce a code-first model.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// Each DbSet is virtual, so a test double can override it. The property names are the
        /// names that queries use.
        /// </summary>
        public virtual DbSet<DataSource> DataSources { get; set; }
        public virtual DbSet<FieldDetail> FieldDetails { get; set; }
        public virtual DbSet<FieldRelation> FieldRelations { get; set; }
        public virtual DbSet<SchemaVersion> SchemaVersions { get; set; }
        public virtual DbSet<Setting> Settings { get; set; }
        public virtual DbSet<TableDetail> TableDetails { get; set; }
        public virtual DbSet<UsedField> UsedFields { get; set; }
        public virtual DbSet<UserDrilldownView> UserDrilldownViews { get; set; }
        public virtual DbSet<UserFavorite> UserFavorites { get; set; }
        public virtual DbSet<UserEntity> UserEntities { get; set; }
        public virtual DbSet<UserSetting> UserSettings { get; set; }
        public virtual DbSet<MachineSetting> MachineSettings { get; set; }
        public virtual DbSet<GroupEntity> GroupEntities { get; set; }
        public virtual DbSet<DashboardEntity> DashboardEntities { get; set; }
        public virtual DbSet<VisualEntity> VisualEntities { get; set; }
        public virtual DbSet<DashboardPageEntity> DashboardPageEntities { get; set; }
        public virtual DbSet<ReportEntity> Reports { get; set; }
        public virtual DbSet<ReportOptionEntity> ReportOptionEntities { get; set; }
        public virtual DbSet<UserReportOption> UserReportOptions { get; set; }
        public virtual DbSet<ReportVersionEntity> ReportVersions { get; set; }
        public virtual DbSet<ScheduledTaskEntity> ScheduledTaskEntities { get; set; }
        public virtual DbSet<ReportRunOption> ReportRunOptions { get; set; }
        public virtual DbSet<ReportRun> ReportRuns { get; set; }
        public virtual DbSet<ScheduledTaskReportOption> ScheduledTaskReportOptions { get; set; }
        public virtual DbSet<FolderEntity> FolderEntities { get; set; }
        public virtual DbSet<CustomInstaller> CustomInstallers { get; set; }
        public virtual DbSet<ReportRunOutput> ReportRunOutputs { get; set; }
        public virtual DbSet<ReportVersionTemplate> ReportVersionTemplates { get; set; }
        public virtual DbSet<BudgetEntity> BudgetEntities { get; set; }
        public virtual DbSet<BudgetNumber> BudgetNumbers { get; set; }
        public virtual DbSet<Dimension> Dimensions { get; set; }
        public virtual DbSet<DimensionSet> DimensionSets { get; set; }
        public virtual DbSet<DimensionValue> DimensionValues { get; set; }
        public virtual DbSet<Operation> Operations { get; set; }
        public virtual DbSet<BudgetForm> BudgetForms { get; set; }
        public virtual DbSet<BudgetFormGLAccount> BudgetFormGLAccounts { get; set; }
        public virtual DbSet<BudgetFormAssignment> BudgetFormAssignments { get; set; }
        public virtual DbSet<BudgetFormStagingNumber> BudgetFormStagingNumbers { get; set; }
        public virtual DbSet<BudgetFormAssignmentFile> BudgetFormAssignmentFiles { get; set; }
        public virtual DbSet<BudgetFormAssignmentFileData> BudgetFormAssignmentFileDatas { get; set; }
        public virtual DbSet<BudgetPeriod> BudgetPeriods { get; set; }
		public virtual DbSet<GroupWebPermission> GroupWebPermissions { get; set; }
		public virtual DbSet<UserWebPermission> UserWebPermissions { get; set; }
        public virtual DbSet<BudgetStructureNode> BudgetStructureNodes { get; set; }
        public virtual DbSet<BudgetFormDimension> BudgetFormDimensions { get; set; }
        public virtual DbSet<BudgetExcelForm> BudgetExcelForms { get; set; }
        /// <summary>
        /// Unlike its neighbours, this property's name is the same as its type name.
        /// </summary>
        public virtual DbSet<BudgetExcelFormData> BudgetExcelFormData { get; set; }
        public virtual DbSet<DimensionSetValue> DimensionSetValues { get; set; }
        public virtual DbSet<BudgetCommentView> BudgetCommentViews { get; set; }
        public virtual DbSet<BudgetComment> BudgetComments { get; set; }
        public virtual DbSet<BudgetScheduledNotification> BudgetScheduledNotifications { get; set; }
		/// <summary>
		/// These sets map the scheduler tables, whose types are marked Obsolete. Each use of those
		/// types raises a build warning.
		/// </summary>
		public virtual DbSet<QRTZ_BLOB_TRIGGERS> QRTZ_BLOB_TRIGGERS { get; set; }
		public virtual DbSet<QRTZ_CALENDARS> QRTZ_CALENDARS { get; set; }
		public virtual DbSet<QRTZ_CRON_TRIGGERS> QRTZ_CRON_TRIGGERS { get; set; }
		public virtual DbSet<QRTZ_FIRED_TRIGGERS> QRTZ_FIRED_TRIGGERS { get; set; }
		public virtual DbSet<QRTZ_JOB_DETAILS> QRTZ_JOB_DETAILS { get; set; }
		public virtual DbSet<QRTZ_LOCKS> QRTZ_LOCKS { get; set; }
		public virtual DbSet<QRTZ_PAUSED_TRIGGER_GRPS> QRTZ_PAUSED_TRIGGER_GRPS { get; set; }
		public virtual DbSet<QRTZ_SCHEDULER_STATE> QRTZ_SCHEDULER_STATE { get; set; }
		public virtual DbSet<QRTZ_SIMPLE_TRIGGERS> QRTZ_SIMPLE_TRIGGERS { get; set; }
		public virtual DbSet<QRTZ_SIMPROP_TRIGGERS> QRTZ_SIMPROP_TRIGGERS { get; set; }
		public virtual DbSet<QRTZ_TRIGGERS> QRTZ_TRIGGERS { get; set; }
	}
}
