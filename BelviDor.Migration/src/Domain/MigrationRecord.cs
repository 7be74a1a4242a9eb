/*
 * Stores the outcome of one migration within an install: its name, success flag and result text.
 * Its database id and install link can be reached only by the mapping, through the Persistance
 * expressions.
 */
namespace BelviDor.Migration.Domain {
    using System;
    using System.Linq.Expressions;

    public class MigrationRecord {
        #region Properties
        public string Name { get; protected set; }
        public bool IsSuccess { get; protected set; }
        public string Result { get; protected set; }

        public Install Install { get; protected set; }
        #endregion

        #region Constructor(s)

        public MigrationRecord(string name, bool isSuccess, string result) {
            if(String.IsNullOrEmpty(name)) {
                throw new ArgumentNullException(nameof(name));
            }

            // An empty result is refused, so every stored record carries text; MigrationResult
            // enforces the same rule, so records built from it pass.
            if(String.IsNullOrEmpty(result)) {
                throw new ArgumentNullException(nameof(result));
            }

            Name = name;
            IsSuccess = isSuccess;
            Result = result;
        }

        #endregion

        #region Persistence
        protected long Id { get; set; }

        /// <summary>
        /// Foreign key to the owning install, filled by the mapping rather than by the constructor.
        /// </summary>
        protected long InstallId { get; set; }

        /// <summary>
        /// For Entity Framework materialisation only.
        /// </summary>
        protected MigrationRecord() { }

        public static class Persistance {
            /// <summary>
            /// Composite key pairing the record's generated id with the owning install's id.
            /// </summary>
            public static Expression<Func<MigrationRecord, object>> Key { get; } =
                mr => new { Id = mr.Id, InstallId = mr.InstallId };

            public static Expression<Func<MigrationRecord, long>> Id { get; } =
                mr => mr.Id;

            public static Expression<Func<MigrationRecord, string>> Name { get; } =
                mr => mr.Name;

            public static Expression<Func<MigrationRecord, bool>> IsSuccess { get; } =
                mr => mr.IsSuccess;

            public static Expression<Func<MigrationRecord, string>> Result { get; } =
                mr => mr.Result;

            public static Expression<Func<MigrationRecord, Install>> Install { get; } =
                mr => mr.Install;

            public static Expression<Func<MigrationRecord, long>> InstallId { get; } =
                mr => mr.InstallId;

        }
        #endregion
    }
}
