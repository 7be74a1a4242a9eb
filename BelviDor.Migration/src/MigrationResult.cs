/*
 * Immutable outcome of one migration: a success flag and a required non-empty message, which
 * becomes the stored record's result text.
 */
namespace BelviDor.Migration {
    using System;

    public class MigrationResult {
        public string Result { get; }
        public bool Success { get; }

        public MigrationResult(bool success, string result) {
            if (String.IsNullOrEmpty(result)) {
                throw new ArgumentNullException(nameof(result));
            }

            Success = success;
            Result = result;
        }
    }
}
