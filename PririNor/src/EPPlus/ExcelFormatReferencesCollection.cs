/*
 * Builds the list of d:reference children under one references node, wrapping each matched element
 * as an ExcelFormatReference through LoadItems.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace PririNor.EPPlus
{
    public class ExcelFormatReferencesCollection : XmlCollectionBase<ExcelFormatReference>
    {
        public ExcelFormatReferencesCollection(XmlNamespaceManager namespaceManager, XmlNode node)
            : base(namespaceManager, node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
        }

        protected override List<ExcelFormatReference> LoadItems()
        {
            var formats = new List<ExcelFormatReference>();

            // The path has no './/', so only direct reference children match, in document order; a
            // node with none yields an empty list.
            foreach (XmlNode node in this.TopNode.SelectNodes("d:reference", this.NameSpaceManager))
            {
                formats.Add(new ExcelFormatReference(this.NameSpaceManager, node));
            }

            return formats;
        }
    }
}
