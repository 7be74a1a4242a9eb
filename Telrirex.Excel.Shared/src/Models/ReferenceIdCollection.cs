using System.Collections.Generic;
using GartaDex;

namespace Telrirex.Excel.Shared.Models
{
    /// <summary>
    /// Read-only list of reference ids; its contents are fixed at construction.
    /// </summary>
    internal class ReferenceIdCollection : ReadOnlyCollectionBase<int>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ReferenceIdCollection()
        {
        }

        /// <summary>
        /// Constructor with <see cref="IEnumerable{T}"/>.
        /// </summary>
        /// <param name="referenceIds">It will be used to populate the ReferenceIdCollection.</param>
        public ReferenceIdCollection( IEnumerable<int> referenceIds ) : base( referenceIds )
        {
        }
    }
}
