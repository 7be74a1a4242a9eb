/*
 * Compares settings by Id and Name together, regardless of the concrete subclass. Two nulls are
 * equal, and a null is never equal to a non-null instance. The hash combines the same two fields,
 * with a null field counting as 0, so it stays consistent with Equals.
 */
namespace SelviZa.Stelvio.Core.Configuration
{
    using System.Collections.Generic;

    /// <summary>
    /// Class to compare SettingsBase instances.
    /// </summary>
    public sealed class SettingsBaseEqualityComparer : IEqualityComparer<SettingsBase>
    {
        public bool Equals(SettingsBase x, SettingsBase y)
        {
            if(ReferenceEquals(x, y))
            {
                return true;
            }

            if(x is null)
            {
                return false;
            }

            if(y is null)
            {
                return false;
            }

            return x.Id == y.Id && x.Name == y.Name;
        }

        public int GetHashCode(SettingsBase obj)
        {
            unchecked
            {
                return ((obj.Id != null ? obj.Id.GetHashCode() : 0) * 397) ^ (obj.Name != null ? obj.Name.GetHashCode() : 0);
            }
        }
    }
}
