/*
 * Pairs a user data key with a JetRange and compares by value. Two cells are equal only when both
 * the key and the range are equal.
 */
using System;

namespace Telrirex.Excel
{
    internal class UserDataCell
    {
        public UserDataKey Key { get; private set; }
        public JetRange Range { get; private set; }

        public UserDataCell(UserDataKey key, JetRange range)
        {
            // Both values are checked for null here, so Equals and GetHashCode can use them
            // without null checks.
            Key = key ?? throw new ArgumentNullException(nameof(key));
            Range = range ?? throw new ArgumentNullException(nameof(range));
        }

        #region Overrides
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType()) { return false; }
            UserDataCell cell = (UserDataCell)obj;
            return Key.Equals(cell.Key) && Range.Equals(cell.Range);
        }

        public override int GetHashCode()
        {
            // XOR with 0 changes nothing, so the hash is the key's hash XOR the range's hash.
            return 0 ^
                Key.GetHashCode() ^ Range.GetHashCode();
        }
        #endregion
    }
}
