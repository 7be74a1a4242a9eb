/*
 * Get-only description of one ribbon entry: a display name, the RibbonItems flag it stands for and
 * whether it is shown by default. Two instances are equal only when all three fields match.
 */
using System;

namespace TalbeTia
{
    internal class RibbonItemInfo
    {
        public string Name { get; }

        public RibbonItems RibbonItem { get; }

        public Boolean IsShownByDefault { get; }

        public RibbonItemInfo(string name, RibbonItems item, Boolean isShownByDefault)
        {
            // A null, empty or whitespace-only name throws ArgumentNullException.
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
            RibbonItem = item;
            IsShownByDefault = isShownByDefault;
        }

        public override Boolean Equals(Object obj)
        {
            if ((obj == null) || GetType() != obj.GetType())
            {
                return false;
            }

            RibbonItemInfo other = (RibbonItemInfo)obj;

            if (Name != other.Name)
            {
                return false;
            }

            if (RibbonItem != other.RibbonItem)
            {
                return false;
            }

            if (IsShownByDefault != other.IsShownByDefault)
            {
                return false;
            }

            return true;
        }

        public override Int32 GetHashCode()
        {
            // Equal instances share all three fields, so their summed hashes always match.
            return Name.GetHashCode() + RibbonItem.GetHashCode() + IsShownByDefault.GetHashCode();
        }
    }
}
