using GartaDex;
using System.Collections.Generic;

namespace Telrirex.Data.Cubes
{
	// Contains a collection of fields.
	internal class CubeMemberCollection : CollectionBase<CubeMemberInfo>
	{


        // Initializes a new instance of the CubeFieldCollection class.
        public CubeMemberCollection()
            : base()
        {
        }


        // Initializes a new instance of the CubeFieldCollection class.
        // param items: collection can be empty, but the reference cannot be null
        public CubeMemberCollection(IEnumerable<CubeMemberInfo> items)
            : base(items)
        {
        }
    }
}
