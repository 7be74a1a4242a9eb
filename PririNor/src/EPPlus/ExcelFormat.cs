/*
 * Wraps one d:format element, exposing its dxfId attribute and, when the element has a
 * d:references descendant, a collection built from that node. The './/' path finds a references
 * element nested at any depth below the format.
 */
using System;
using System.Xml;
using OfficeOpenXml;

namespace PririNor.EPPlus
{
    public class ExcelFormat : XmlCollectionItemBase
    {
        public int FormatId
        {
            get
            {
                // The attribute is re-read on every access, and int.MinValue is passed as the
                // fallback, so callers should treat that value as meaning no dxfId.
                return this.GetXmlNodeInt("@dxfId", int.MinValue);
            }
        }

        public ExcelFormatReferencesCollection References { get; }

        public ExcelFormat(XmlNamespaceManager namespaceManager, XmlNode node) : base(namespaceManager, node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            var referencesNode = node.SelectSingleNode(".//d:references", this.NameSpaceManager);
            // When no references element exists, References stays null rather than empty, so
            // callers must null-check it.
            if (referencesNode != null)
            {
                this.References = new ExcelFormatReferencesCollection(this.NameSpaceManager, referencesNode);
            }
        }
    }
}
