using System;

namespace Telrirex.Data.Cubes
{
	// Passes a member and its filter value and is used for cubes as a substitue for the
	// FilterPair used in tables.
	internal class CubeFilterInfo<T>
	{


		// Gets the member this filter targets.
		public CubeMemberInfo Field { get; private set; }
		
		
		// Gets the filter value.
		public T Value { get; private set; }
		


		// Initializes a new instance of the CubeFilter class.
		public CubeFilterInfo(CubeMemberInfo field, T value)
		{
			if (field == null)
				throw new ArgumentNullException("field");
			// For a value-type T this check never fires; for string it rejects null but accepts
			// empty.
			if (value == null)
				throw new ArgumentNullException("value");
			this.Field = field;
			this.Value = value;
		}

	}
}
