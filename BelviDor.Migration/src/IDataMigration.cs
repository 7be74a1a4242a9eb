/*
 * Contract for one named migration step that returns its outcome as a MigrationResult.
 */
namespace BelviDor.Migration {
    public interface IDataMigration {
        string Name { get; }

        MigrationResult Migrate();
    }
}
