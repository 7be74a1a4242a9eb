using System.Collections.Generic;

using GartaDex;

namespace Telrirex.Excel.Models
{
    /// <summary>
    /// Provide access to a list of reference ids.
    /// </summary>
    internal class ReferenceIdCollection : ReadOnlyCollectionBase<int>
    {
        #region Constructors

        public ReferenceIdCollection()
            : base()
        {
        }

        /// <summary>
        /// The ids are stored read-only in the order given.
        /// </summary>
        public ReferenceIdCollection(IEnumerable<int> referenceIds)
            : base(referenceIds)
        {
        }

        #endregion Constructors
    }
}
