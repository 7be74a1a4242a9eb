using System.Collections.Generic;

using GartaDex;

namespace Telrirex.Excel.Models
{
    /// <summary>
    /// Provide access to a collection of LayoutElementInfos.
    /// </summary>
    internal class LayoutElementCollection : CollectionBase<LayoutElementInfo>
    {
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LayoutElementCollection()
        {
        }

        /// <summary>
        /// IEnumerable<LayoutElementInfo> constructor.
        /// </summary>
        /// <param name="elements">Initial elements in the collection.</param>
        public LayoutElementCollection(IEnumerable<LayoutElementInfo> elements)
            : base(elements)
        {
        }

        #endregion Constructors
    }
}
