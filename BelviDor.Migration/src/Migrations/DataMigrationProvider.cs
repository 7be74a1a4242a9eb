/*
 * Picks the migrations for a run from the version the previous install reached. All of them share
 * one accounts unit of work and one legacy context.
 */
namespace BelviDor.Migration.Migrations {
    using System;
    using System.Collections.Generic;
    using Accounts.Core.UnitOfWork;
    using Database.Entities;
    using Standard;

    public class DataMigrationProvider : IDataMigrationProvider {
        IUnitOfWork AccountsUnitOfWork { get; }
        JetServiceEntities JetServiceEntities { get; }
        AdminModel AdminModel { get; }

        static Version Version_20_0 { get; } = new Version(20, 0);

        public DataMigrationProvider(
            AdminModel admin,
            IUnitOfWork accountsUnitOfWork,
            JetServiceEntities jetServiceEntities
        ) {
            // Not checked here; InitializeDatabases throws ArgumentNullException when built with a
            // null admin, which happens only when lastVersion is null.
            this.AdminModel = admin;
            AccountsUnitOfWork = accountsUnitOfWork ?? throw new ArgumentNullException(nameof(accountsUnitOfWork));
            JetServiceEntities = jetServiceEntities ?? throw new ArgumentNullException(nameof(jetServiceEntities));
        }

        /// <summary>
        /// Null means there is no earlier install, so only InitializeDatabases runs. Otherwise
        /// UpdateReportConversion always runs first, and _20_0_Upgrade follows only below 20.0. For
        /// example, null gives one migration, 1.0 gives two and 20.0 gives one.
        /// </summary>
        public IDataMigration[] GetDataMigrations(Version lastVersion) {
            List<IDataMigration> migrations = new List<IDataMigration>();

            if (lastVersion == null) {
                migrations.Add(new InitializeDatabases(this.AdminModel, AccountsUnitOfWork, JetServiceEntities));
            }
            else {
                migrations.Add(new UpdateReportConversion(JetServiceEntities));

                if (lastVersion < Version_20_0) {
                    migrations.Add(new BelviDor._20_0_Upgrade(AccountsUnitOfWork, JetServiceEntities));
                }
            }

            return migrations.ToArray();
        }
    }
}
