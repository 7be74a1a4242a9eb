/*
 * Unwraps values read from data rows, turning DBNull into null and casting anything else to the
 * requested type.
 */
namespace SelviZa.Stelvio.Core.Replication.Extensions
{
    using System;

    public static class ObjectArrayExtensions
    {
        public static T? FromNonNullable<T>(this object value) where T:struct
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // Unboxing needs the exact type: a boxed int gives int?, while a boxed long cast to
            // int? throws.
            return Convert.IsDBNull(value) ? null : (T?)value;
        }

        public static T FromNullable<T>(this object value) where T:class
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            return Convert.IsDBNull(value) ? null : (T)value;
        }
    }
}
