using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace PririNor.EPPlus
{
    /// <summary>
    /// The child items of a pivot cache node (s, n, b, d, e, m or x elements), in document order.
    /// </summary>
    public class SharedItemsCollection : XmlCollectionBase<SharedItem>
    {
        public SharedItemsCollection(XmlNamespaceManager namespaceManager, XmlNode node) : base(namespaceManager, node)
        {
        }

        protected override List<SharedItem> LoadItems()
        {
            return TopNode.ChildNodes.OfType<XmlElement>().Select(e => new SharedItem(NameSpaceManager, e)).ToList();
        }
    }

    /// <summary>
    /// One shared item; Value is its v attribute (null for a missing value, an m element).
    /// </summary>
    public class SharedItem : XmlCollectionItemBase
    {
        public SharedItem(XmlNamespaceManager namespaceManager, XmlNode node) : base(namespaceManager, node)
        {
        }

        public string Value => GetXmlNodeString("@v", null);
    }

    /// <summary>
    /// A cacheField of a pivot cache definition.
    /// </summary>
    public class CacheField : XmlCollectionItemBase
    {
        public CacheField(XmlNamespaceManager namespaceManager, XmlNode node) : base(namespaceManager, node)
        {
            SharedItems = new SharedItemsCollection(namespaceManager, node.SelectSingleNode("d:sharedItems", namespaceManager));
        }

        public string Name => GetXmlNodeString("@name", string.Empty);

        public SharedItemsCollection SharedItems { get; }
    }
}
