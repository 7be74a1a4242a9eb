/*
 * Builds the list of d:format elements directly under its top node, wrapping each as an
 * ExcelFormat so that format's references become reachable.
 */
using System.Collections.Generic;
using System.Xml;
using OfficeOpenXml;

namespace PririNor.EPPlus
{
    public class ExcelFormatsCollection : XmlCollectionBase<ExcelFormat>
    {
        /// <summary>
        /// No null check is made here; a null node goes straight to the base constructor.
        /// </summary>
        public ExcelFormatsCollection(XmlNamespaceManager namespaceManager, XmlNode node) : base(namespaceManager, node)
        {
        }

        protected override List<ExcelFormat> LoadItems()
        {
            List<ExcelFormat> formats = new List<ExcelFormat>();

            // Only direct format children match, in document order; none gives an empty list.
            foreach (XmlNode formatNode in TopNode.SelectNodes("d:format", NameSpaceManager))
            {
                formats.Add(new ExcelFormat(NameSpaceManager, formatNode));
            }

            return formats;
        }
    }
}
