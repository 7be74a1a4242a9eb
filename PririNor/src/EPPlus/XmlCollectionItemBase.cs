using System;
using System.Globalization;
using System.Xml;

namespace PririNor.EPPlus
{
    /// <summary>
    /// Reads and writes one XML node of a workbook part (EPPlus keeps its own XmlHelper members
    /// internal). Paths are XPath relative to TopNode, "d" being the spreadsheetml namespace.
    /// </summary>
    public class XmlCollectionItemBase
    {
        public XmlCollectionItemBase(XmlNamespaceManager namespaceManager, XmlNode topNode)
        {
            NameSpaceManager = namespaceManager ?? throw new ArgumentNullException(nameof(namespaceManager));
            TopNode = topNode;
        }

        public XmlNamespaceManager NameSpaceManager { get; }

        public XmlNode TopNode { get; }

        protected string GetXmlNodeString(string path, string defaultValue = "")
        {
            return TopNode?.SelectSingleNode(path, NameSpaceManager)?.Value ?? TopNode?.SelectSingleNode(path, NameSpaceManager)?.InnerText ?? defaultValue;
        }

        protected int GetXmlNodeInt(string path, int defaultValue)
        {
            return int.TryParse(GetXmlNodeString(path, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
        }

        protected bool GetXmlNodeBool(string path, bool defaultValue)
        {
            string value = GetXmlNodeString(path, null);
            return value == null ? defaultValue : value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only attribute paths ("@name") are written; the attribute is created when missing.
        /// </summary>
        protected void SetXmlNodeString(string path, string value)
        {
            if (!path.StartsWith("@"))
                throw new NotSupportedException("Only attributes of the top node can be written.");

            var element = (XmlElement)TopNode;
            element.SetAttribute(path.Substring(1), value);
        }
    }
}
