/*
 * Equality and hashing for a Hashtable that mixes LocalizedString keys with plain string lookups,
 * so that either can be used in either argument position.
 */
using System;
using System.Collections;

namespace GartaDex
{
    class TagComparer : IEqualityComparer
    {
        public new bool Equals(object x, object y)
        {
            // Exactly one null argument makes the XOR true, so the result is false; two nulls fall
            // through to the next check and count as equal.
            if (x == null ^ y == null)
            {
                return false;
            }

            if (x == null && y == null)
            {
                return true;
            }

            // Covers a LocalizedString against a string and two LocalizedStrings; two plain
            // strings, or any other types, end up returning false.
            if (x is LocalizedString && y is string ||
                y is LocalizedString && x is LocalizedString)
            {
                return x.Equals(y);
            }

            if (y is LocalizedString && x is string)
            {
                return y.Equals(x);
            }

            return false;
        }

        public int GetHashCode(object obj)
        {
            if (obj is null)
            {
                return 0;
            }

            if (obj is string s)
            {
                // Upper-casing a string gives the same hash as LocalizedString.GetHashCode for
                // equal text, so a string lookup finds its bucket.
                obj = s.ToUpper();
            }

            return obj.GetHashCode();
        }
    }
}
