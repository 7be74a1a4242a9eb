/*
 * Strongly typed list of child crumbs built on the generic CollectionBase, created empty or filled
 * from an existing sequence.
 */
using System.Collections.Generic;
using GartaDex;

namespace Telrirex.Framework.Forms
{
    internal class BreadCrumbCollection : CollectionBase<BreadCrumb>
    {
        public BreadCrumbCollection()
        {
        }

        public BreadCrumbCollection(IEnumerable<BreadCrumb> items) : base(items)
        {
        }
    }
}
