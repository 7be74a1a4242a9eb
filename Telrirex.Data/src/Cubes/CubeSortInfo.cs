/*
 * Pairs a cube member with a sort direction; the one-argument constructor sorts ascending.
 */
using Telrirex.Data.Shared;

namespace Telrirex.Data.Cubes
{
    internal class CubeSortInfo : SortInfo<CubeMemberInfo>
    {
        public CubeSortInfo(CubeMemberInfo field) : this(field, false) { }

        public CubeSortInfo(CubeMemberInfo field, bool descending) : base(field, descending) { }
    }
}
