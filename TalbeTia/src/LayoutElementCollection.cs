namespace TalbeTia {
	using System.Collections.Generic;
	using GartaDex;

	/// <summary>
	/// A collection of <see cref="LayoutElementInfo"/>.
	/// </summary>
	internal class LayoutElementCollection : CollectionBase<LayoutElementInfo> {
		/// <summary>
		/// Initializes a new instance of the LayoutElementCollection class.
		/// </summary>
		public LayoutElementCollection() {
		}

		/// <summary>
		/// Initializes a new instance of the LayoutElementCollection class that contains elements copied from the specified collection.
		/// </summary>
		/// <param name="elements">The collection whose elements are copied to the new collection.</param>
		public LayoutElementCollection(IEnumerable<LayoutElementInfo> elements) : base(elements) { }
	}
}
