/*
 * Creates the next install record and later persists it; disposing releases the storage.
 */
namespace BelviDor.Migration {
    using System;
    using Domain;

    public interface IMigrationUnitOfWork : IDisposable {
        Install GetNextInstall();

        void Complete();
    }
}
