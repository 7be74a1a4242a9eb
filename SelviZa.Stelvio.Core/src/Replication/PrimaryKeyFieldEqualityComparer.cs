/*
 * Compares primary-key column descriptions by name, table, field and key sequence. The hash is
 * built from the same four values, so equal entries hash alike.
 */
using System.Collections.Generic;

namespace SelviZa.Stelvio.Core.Replication
{
    public class PrimaryKeyFieldEqualityComparer : IEqualityComparer<PrimaryKeyField>
    {
        public bool Equals(PrimaryKeyField x, PrimaryKeyField y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // string.Equals here is ordinal and case-sensitive, and two null strings count as
            // equal.
            return string.Equals(x.Name, y.Name) &&
                   x.KeySequence == y.KeySequence &&
                   string.Equals(x.TableName, y.TableName) &&
                   string.Equals(x.FieldName, y.FieldName) &&
                   string.Equals(x.Name, y.Name);
        }

        public int GetHashCode(PrimaryKeyField obj)
        {
            if (obj == null)
            {
                return 0;
            }

            unchecked
            {
                var hashCode = obj.Name != null ? obj.Name.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (obj.TableName != null ? obj.TableName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (obj.FieldName != null ? obj.FieldName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ obj.KeySequence.GetHashCode();
                // Zero is replaced by 1, so a non-null entry never shares the hash returned for
                // null.
                hashCode = hashCode == 0 ? 1 : hashCode;
                return hashCode;
            }
        }
    }
}
