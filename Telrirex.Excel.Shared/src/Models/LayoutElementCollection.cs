using System.Collections.Generic;
using GartaDex;

namespace Telrirex.Excel.Shared.Models
{
    /// <summary>
    /// Contains a collection of <see cref="LayoutElementInfo"/> objects
    /// </summary>
    internal class LayoutElementCollection : CollectionBase<LayoutElementInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutElementCollection"/> class.
        /// </summary>
        public LayoutElementCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutElementCollection"/> class.
        /// </summary>
        /// <param name="elements">The elements.</param>
        public LayoutElementCollection(IEnumerable<LayoutElementInfo> elements) : base(elements)
        {
        }
    }
}
