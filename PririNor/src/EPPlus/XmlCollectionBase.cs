/*
 * Lazily loads a read-only list from an XML node. The first index, Count or enumeration runs
 * LoadItems once and caches the result.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace PririNor.EPPlus
{
    /// <summary>
    /// The items below one XML node, read once on first access.
    /// </summary>
    public abstract class XmlCollectionBase<T> : XmlCollectionItemBase, IReadOnlyList<T>
    {
        private List<T> myItems;

        protected XmlCollectionBase(XmlNamespaceManager namespaceManager, XmlNode topNode) : base(namespaceManager, topNode)
        {
        }

        /// <summary>
        /// When TopNode is null the list is empty and LoadItems is never called.
        /// </summary>
        private List<T> Items => myItems ?? (myItems = TopNode == null ? new List<T>() : LoadItems());

        protected abstract List<T> LoadItems();

        public T this[int index] => Items[index];

        public int Count => Items.Count;

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
