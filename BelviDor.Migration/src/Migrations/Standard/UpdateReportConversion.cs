/*
 * Flags every stored report version as needing conversion and saves the legacy context. The
 * provider runs it on every run that follows an earlier install.
 */
namespace BelviDor.Migration.Migrations.Standard {
    using System;
    using System.Data.Entity;
    using System.Linq;
    using System.Text;
    using Database.Entities;

    public class UpdateReportConversion : IDataMigration {
        JetServiceEntities JetServiceEntities { get; }
        StringBuilder Logger { get; } = new StringBuilder();

        public UpdateReportConversion(
            JetServiceEntities jetServiceEntities
        ) {
            JetServiceEntities = jetServiceEntities ?? throw new ArgumentNullException(nameof(jetServiceEntities));
        }

        public string Name => nameof(UpdateReportConversion);

        public MigrationResult Migrate() {
            try {
                // Loads all report versions; an empty table still succeeds with nothing changed.
                foreach (ReportVersionEntity version in JetServiceEntities.ReportVersions) {
                    version.ConvertRequired = true;
                }

                Logger.Append("Report version set to convert required.");

                JetServiceEntities.SaveChanges();
                
                return new MigrationResult(true, Logger.ToString());
            }
            catch (Exception x) {
                // A failure here stops the run before _20_0_Upgrade, which the provider places
                // after this migration.
                return new MigrationResult(false, x.Message + " :: " + Logger.ToString());
            }
        }
    }
}
