/*
 * Get-only description of a ribbon group: a name, a tag and the descriptions of its items,
 * compared by value so that two groups built from the same data are equal. The constructor rejects
 * a null or blank name or tag and a null item sequence. Equals and GetHashCode enumerate Items on
 * every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalbeTia
{
    internal class RibbonGroupInfo
    {
        public string Name { get; }

        public string Tag { get; }

        public IEnumerable<RibbonItemInfo> Items { get; }

        public RibbonGroupInfo(string name, string tag, IEnumerable<RibbonItemInfo> items)
        {
            // Empty or whitespace-only text also throws ArgumentNullException, not only null.
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            if (String.IsNullOrWhiteSpace(tag))
            {
                throw new ArgumentNullException("tag");
            }

            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            Name = name;
            Tag = tag;
            Items = items;
        }

        public override Boolean Equals(Object obj)
        {
            if ((obj == null) || GetType() != obj.GetType())
            {
                return false;
            }

            RibbonGroupInfo other = (RibbonGroupInfo)obj;

            if (Name != other.Name)
            {
                return false;
            }

            if (Tag != other.Tag)
            {
                return false;
            }

            // Item order matters here, so the same items in a different order make the groups
            // unequal.
            if (!Items.SequenceEqual(other.Items))
            {
                return false;
            }

            return true;
        }

        public override Int32 GetHashCode()
        {
            // Summing the hashes ignores item order, so groups that Equals treats as equal always
            // hash alike, while reordered groups also share a hash.
            Int32 hashCode = Name.GetHashCode() + Tag.GetHashCode();

            foreach (RibbonItemInfo item in Items)
            {
                hashCode += item.GetHashCode();
            }

            return hashCode;
        }
    }
}
