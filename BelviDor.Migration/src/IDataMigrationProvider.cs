/*
 * Supplies the ordered migrations for the version the previous install reached, or for null.
 */
namespace BelviDor.Migration {
    using System;

    public interface IDataMigrationProvider {
        IDataMigration[] GetDataMigrations(Version lastVersion);
    }
}
