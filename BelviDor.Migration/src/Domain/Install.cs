/*
 * Models one migration pass: when it ran, the version it started from, the target version, and one
 * record per migration attempted. Versions are held as strings for storage and parsed on read.
 * Records are added publicly only through AddMigration, which rejects empty and repeated names.
 * The nested Persistance class exposes the protected members as expressions so the mapping can
 * reach them.
 */
namespace BelviDor.Migration.Domain {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Linq.Expressions;

    public class Install {
        #region Properties

        public DateTime Timestamp { get; protected set; }

        public string FromVersionString { get; protected set; }
        public string ToVersionString { get; protected set; }

        public Version From {
            get {
                // A missing or blank start string means a fresh database and yields null, which
                // the provider treats as needing initialisation.
                if (!String.IsNullOrWhiteSpace(FromVersionString)) {
                    return Version.Parse(FromVersionString);
                }
                return null;
            }
        }

        /// <summary>
        /// Throws if the stored text cannot be parsed; the public constructor never leaves it null.
        /// </summary>
        public Version To => Version.Parse(ToVersionString);

        public IReadOnlyCollection<MigrationRecord> MigrationRecordsCollection => MigrationRecords;
        protected virtual Collection<MigrationRecord> MigrationRecords { get; set; }
        #endregion

        #region Constructor(s)
        public Install(DateTime timestamp, Version from, Version to) {
            Timestamp = timestamp;
            FromVersionString = from?.ToString();
            // The target is required, while the start may be null.
            ToVersionString = to?.ToString() ?? throw new ArgumentNullException(nameof(to));
            MigrationRecords = new Collection<MigrationRecord>();
        }
        #endregion
        #region Methods
        public void AddMigration(string migrationName, bool isSuccess, string result) {
            if (String.IsNullOrEmpty(migrationName)) {
                throw new ArgumentNullException(nameof(migrationName));
            }

            // Names compare case-insensitively, so "Foo" and "foo" count as the same migration.
            if (MigrationRecords.Any(mr => mr.Name.ToLower().Equals(migrationName.ToLower()))) {
                throw new InvalidOperationException("The same migration may not be applied multiple times.");
            }

            MigrationRecords.Add(new MigrationRecord(
                migrationName, isSuccess, result
            ));
        }
        #endregion

        #region Persistence
        protected long Id { get; set; }

        /// <summary>
        /// Parameterless constructor for Entity Framework materialisation; it leaves
        /// MigrationRecords unset.
        /// </summary>
        protected Install() { }

        public static class Persistance {

            public static Expression<Func<Install, long>> Key { get; } =
                i => i.Id;

            public static Expression<Func<Install, long>> Id { get; } =
                i => i.Id;

            public static Expression<Func<Install, DateTime>> Timestamp { get; } =
                i => i.Timestamp;

            public static Expression<Func<Install, string>> From { get; } =
                i => i.FromVersionString;

            public static Expression<Func<Install, string>> To { get; } =
                i => i.ToVersionString;

            public static Expression<Func<Install, ICollection<MigrationRecord>>> MigrationRecords { get; } =
                i => i.MigrationRecords;

        }
        #endregion
    }
}
