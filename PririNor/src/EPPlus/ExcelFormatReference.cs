/*
 * Wraps one d:reference element and re-reads its field, count and selected attributes on every
 * access instead of caching them. The shared items collection is built from this same reference
 * node, so it works on that element's own content.
 */
using System;
using System.Xml;

namespace PririNor.EPPlus
{
    public class ExcelFormatReference : XmlCollectionItemBase
    {
        public int FieldIndex
        {
            get
            {
                // A missing field attribute yields int.MinValue, not zero.
                return this.GetXmlNodeInt("@field", int.MinValue);
            }
        }

        public int ItemIndexCount
        {
            get
            {
                // A missing count attribute likewise yields int.MinValue.
                return this.GetXmlNodeInt("@count", int.MinValue);
            }
        }

        public bool Selected
        {
            get
            {
                // A missing selected attribute counts as true.
                return this.GetXmlNodeBool("@selected", true);
            }
        }

        public SharedItemsCollection SharedItems { get; }

        public ExcelFormatReference(XmlNamespaceManager namespaceManager, XmlNode node) : base(namespaceManager, node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            this.SharedItems = new SharedItemsCollection(this.NameSpaceManager, node);
        }
    }
}
