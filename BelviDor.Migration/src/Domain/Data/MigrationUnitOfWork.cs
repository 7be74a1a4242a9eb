/*
 * Keeps the install history with Entity Framework: each migration pass adds one Install row with
 * its migration records. GetNextInstall works out the starting version from earlier rows and adds
 * the new row to the context, so it must come before Complete, which saves the row and its
 * records. MigrationContext maps the protected keys through the Persistance expressions.
 */
namespace BelviDor.Migration.Domain.Data {
    using System;
    using System.Linq;
    using System.Data.Entity;

    public class MigrationUnitOfWork : IMigrationUnitOfWork {
        MigrationContext Context { get; }
        bool IsUpgrade { get; }

        /// <summary>
        /// Target stamped on every new install; DataMigrationProvider compares against its own
        /// separate 20.0 value.
        /// </summary>
        public static readonly Version CurrentTargetVersion = new Version(20, 0);

        #region Constructor(s)
        public MigrationUnitOfWork(
            bool isUpgrade,
            MigrationContext context
        ) {
            IsUpgrade = isUpgrade;
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }
        #endregion
        #region Lifetime Methods
        public void Complete() {
            Context.SaveChanges();
        }

        public Install GetNextInstall() {
            // The strings are loaded first and parsed in memory, since the Version constructor
            // cannot run inside the database query. Sorting parsed versions avoids text order, in
            // which "9.0" would follow "20.0". Rows "1.0" and "20.0" give 20.0, and no rows give
            // null.
            Version from = Context.Installs.Select(i => i.ToVersionString).ToList().Select(vs => new Version(vs)).OrderBy(vs => vs).LastOrDefault();
            // With no history, an upgrade run starts from 1.0 so the provider picks the upgrade
            // migrations; otherwise a null start selects initialisation.
            if(from == null && IsUpgrade) {
                from = new Version(1, 0);
            }
            Install install = new Install(DateTime.UtcNow, from, CurrentTargetVersion);
            // Only tracked here; nothing is written until Complete.
            Context.Installs.Add(install);
            return install;
        }

        public void Dispose() {
            Context.Dispose();
        }
        #endregion
    }

    public class MigrationContext : DbContext {
        public const string ContextKey = "Migrations";

        public DbSet<Install> Installs { get; set; }

        #region Constructor(s)
        public MigrationContext(string sqlConnectionString) : base(sqlConnectionString) {
        }
        public MigrationContext():base() {
        }
        #endregion

        #region Entity Configuration
        protected override void OnModelCreating(DbModelBuilder modelBuilder) {
            // ContextKey doubles as the schema name for every table in this context.
            modelBuilder.HasDefaultSchema(MigrationContext.ContextKey);

            var install = modelBuilder.Entity<Install>();
            install.HasKey(Install.Persistance.Key);
            install.Property(Install.Persistance.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            install.Property(Install.Persistance.Timestamp);
            install.Property(Install.Persistance.From);
            install.Property(Install.Persistance.To);
            // Each migration record requires an install, linked through the protected InstallId
            // foreign key.
            install.HasMany(Install.Persistance.MigrationRecords).WithRequired(MigrationRecord.Persistance.Install).HasForeignKey(MigrationRecord.Persistance.InstallId);

            var migrationRecord = modelBuilder.Entity<MigrationRecord>();
            // Composite key of the record's own id and its install's id.
            migrationRecord.HasKey(MigrationRecord.Persistance.Key);
            migrationRecord.Property(MigrationRecord.Persistance.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            migrationRecord.Property(MigrationRecord.Persistance.Name);
            migrationRecord.Property(MigrationRecord.Persistance.IsSuccess);
            migrationRecord.Property(MigrationRecord.Persistance.Result);

            base.OnModelCreating(modelBuilder);
        }
        #endregion
    }
}
