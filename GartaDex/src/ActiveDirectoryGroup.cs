/*
 * Holds a group's name, domain and SID. It prints as Domain\Name, while equality and hashing use
 * only the SID, compared ordinally and case-sensitively.
 */
using System;

namespace GartaDex
{
    internal class ActiveDirectoryGroup
    {
        public string Name { get; private set; }
        public string Domain { get; private set; }
        public string Sid { get; private set; }

        public ActiveDirectoryGroup(string name, string domain, string sid)
        {
            // Nulls become empty strings so Equals and GetHashCode never dereference null; two
            // groups built with null SIDs therefore compare equal.
            Name = name ?? string.Empty;
            Domain = domain ?? string.Empty;
            Sid = sid ?? string.Empty;
        }

        public override string ToString() => $@"{Domain}\{Name}";

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var group = (ActiveDirectoryGroup)obj;
            return Sid.Equals(group.Sid);
        }

        public override int GetHashCode() => Sid.GetHashCode();
    }
}
