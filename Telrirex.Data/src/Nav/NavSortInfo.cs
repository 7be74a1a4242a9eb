/*
 * Pairs a NAV field with a sort direction for one item of a sort clause.
 */
namespace Telrirex.Data.Nav
{
    using Telrirex.Data;

    /// <summary>
    /// Sort clause item for NAV.
    /// </summary>
    internal class NavSortInfo : SortInfo<NavFieldInfo>
    {
        /// <summary>
        /// Neither constructor sets this, so it stays 0 until assigned.
        /// </summary>
        public int FieldIndex { get; set; }

        public NavSortInfo(NavFieldInfo field)
            : this(field, false) { }

        public NavSortInfo(NavFieldInfo field, bool descending)
            : base(field, descending) { }
    }
}
