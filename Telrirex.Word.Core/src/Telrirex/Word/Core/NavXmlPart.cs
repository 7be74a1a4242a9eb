using System;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Telrirex.Word.Core
{
    /// <summary>
    /// Owns the CustomXMLPart COM object passed in and releases it on dispose.
    /// </summary>
    internal class NavXmlPart : IDisposable
    {
        /// <summary>
        /// CustomXML parsed into NavXmlElements.
        /// </summary>
        public NavXmlElement Root { get; private set; }

        /// <summary>
        /// Quick access of "Id" field of the <see cref="CustomXml"/>.
        /// </summary>
        public string Id
        {
            get { return CustomXml.Id; }
        }

        /// <summary>
        /// Part XML for Navigation.
        /// </summary>
        public CustomXMLPart CustomXml { get; private set; }

        /// <summary>
        /// Flag indicating if object has been disposed.
        /// </summary>
        private bool Disposed { get; set; }

        /// <summary>
        /// Create a <see cref="NavXmlPart"/> class for the <paramref name="part"/>.
        /// </summary>
        /// <param name="part">CustomXMLPart class containing the XML for navigation.</param>
        public NavXmlPart(CustomXMLPart part)
        {
            if (part == null) throw new ArgumentNullException("part");
            CustomXml = part;
            // CustomXml must be set before loading, because the prefix lookup and node updates
            // read it.
            LoadRoot(part.XML);
        }

        /// <summary>
        /// Load the Xml from a CustomXMLPart into the nodes structure.
        /// </summary>
        /// <param name="partXml">Xml from <see cref="CustomXMLPart"/></param>
        private void LoadRoot(string partXml)
        {
            XDocument xDoc = XDocument.Parse(partXml);
            // The root and every child use the prefix registered for the part's own namespace URI;
            // the constructor throws when that lookup yields null or an empty string.
            Root = new NavXmlElement(xDoc.Root.Name.LocalName, CustomXml.NamespaceManager.LookupPrefix(CustomXml.NamespaceURI));
            LoadElements(xDoc.Root.Elements(), Root);
            UpdateNodeValues(Root);
        }

        /// <summary>
        /// Recursively loads child elements to parent.
        /// </summary>
        /// <param name="elements">List of child elements.</param>
        /// <param name="parent">Parent node.</param>
        private void LoadElements(System.Collections.Generic.IEnumerable<XElement> elements, NavXmlElement parent)
        {
            NavXmlElement track;
            foreach (XElement element in elements)
            {
                track = new NavXmlElement(element.Name.LocalName, CustomXml.NamespaceManager.LookupPrefix(CustomXml.NamespaceURI), parent);
                parent.Children.Add(track);
                // Elements without child elements become leaves, and only leaves get their values
                // updated.
                if (element.HasElements)
                {
                    LoadElements(element.Elements(), track);
                }
            }
        }

        /// <summary>
        /// If node value is the same as its name update the value.
        /// </summary>
        private void UpdateNodeValues(NavXmlElement element)
        {
            // only need to update terminating (leaf) nodes.
            if (element.Children.Count > 0)
            {
                // Only leaf nodes are written; the recursion goes down to every leaf.
                element.Children.ForEach(UpdateNodeValues);
            }
            else
            {
                // select the node from the custom xml
                CustomXMLNode node = CustomXml.SelectSingleNode(element.XPath);
                // A leaf whose XPath selects nothing is left unchanged.
                if (node != null)
                {
                    try
                    {
                        // A value that is only the element's own name is replaced with the
                        // readable display name.
                        if (node.Text == node.BaseName) node.Text = element.DisplayName;
                    }
                    finally
                    {
                        // Release
                        Marshal.ReleaseComObject(node);
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is no longer needed once the COM object has been released.
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Check that already disposed
            if (!Disposed)
            {
                // Release COM object
                if (disposing && CustomXml != null) Marshal.ReleaseComObject(CustomXml);
                // Setting the flag stops a second call from releasing the same COM object again.
                Disposed = true;
            }
        }

        ~NavXmlPart()
        {
            // The finalizer leaves the COM object alone; only Dispose releases it.
            Dispose(false);
        }
    }
}
