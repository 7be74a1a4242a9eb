/*
 * Runs one migration pass. It opens a new install record, whose starting version decides which
 * migrations apply, and runs those migrations in order. It records each outcome on the install,
 * stops after the first failure and then saves the install with its records.
 */
namespace BelviDor.Migration {
    using Domain;
    using System;

    public class DataMigrationService {
        IMigrationUnitOfWork MigrationUnitOfWork { get; }
        IDataMigrationProvider DataMigrationProvider { get; }

        public DataMigrationService(IMigrationUnitOfWork migrationUnitOfWork, IDataMigrationProvider dataMigrationProvider) {
            MigrationUnitOfWork = migrationUnitOfWork ?? throw new ArgumentNullException(nameof(migrationUnitOfWork));
            DataMigrationProvider = dataMigrationProvider ?? throw new ArgumentNullException(nameof(dataMigrationProvider));
        }

        public void PerformMigrations() {
            Install install = MigrationUnitOfWork.GetNextInstall();

            foreach (IDataMigration migration in DataMigrationProvider.GetDataMigrations(install.From)) {
                MigrationResult result = migration.Migrate();
                install.AddMigration(migration.Name, result.Success, result.Result);

                // The failed migration is already recorded above; later ones are skipped and leave
                // no record.
                if (!result.Success) {
                    break;
                }
            }

            MigrationUnitOfWork.Complete();
        }
    }
}
