/*
 * Lookups on a Table. Fields are matched by name ignoring case, with one variant throwing when the
 * field is absent and one returning null. A typed read of additional properties falls back to a
 * default.
 */
namespace SelviZa.Stelvio.Core.Extensions
{
    using System;
    using Replication;

    public static class TableExtensions
    {
        private const string ERROR_FIELD_NOT_FOUND_IN_TABLE = "{0}: Field not found on table: {1}.";

        public static Field GetFieldByName(this Table table, string fieldName)
        {
            if (table == null)
                throw new ArgumentNullException(nameof(table));
            if (fieldName == null)
                throw new ArgumentNullException(nameof(fieldName));

            // Find returns the first match, so with fields Id and ID both present, asking for id
            // yields whichever comes first.
            return table.Fields.Find(field => field.FieldName.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException(string.Format(ERROR_FIELD_NOT_FOUND_IN_TABLE, table.Name, fieldName));
        }

        public static Field TryGetFieldByName(this Table table, string fieldName)
        {
            if (table == null)
                throw new ArgumentNullException(nameof(table));
            if (fieldName == null)
                throw new ArgumentNullException(nameof(fieldName));

            return table.Fields.Find(field => field.FieldName.Equals(fieldName, StringComparison.OrdinalIgnoreCase));
        }

        public static T GetAdditionalProperty<T>(this Table table, string key, T defaultValue = default)
        {
            if (table.AdditionalProperties.TryGetValue(key, out var value))
            {
                // This is a direct cast, so a stored value of another type throws
                // InvalidCastException instead of returning the default.
                return (T)value;
            }

            return defaultValue;
        }
    }
}
