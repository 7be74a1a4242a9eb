/*
 * Converts DataSourceInfo objects to and from XML. A whole set goes into an XmlDocument under a
 * dataSources root that carries the default source name and the current culture's LCID, and a
 * single source goes into an XElement with attributes the caller supplies. Reading walks the
 * root's child elements, builds each DataSourceInfo from its name and type attributes, and lets
 * JetXmlSerializer fill in the rest. While a set is read, the thread culture is set from the root
 * element by JetXmlSerializer.SetThreadCulture and restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

using GartaDex;
using GartaDex.Resources;
using Telrirex.Data.Shared.Resources;

namespace Telrirex.Data.Shared
{
    /// <summary>
    /// Serializer used for DataSourceInfos. Does not extend from XmlSerializer because
    /// this serializer will be responsible for serializing a number of items that require
    /// many different XmlSerializers.
    /// </summary>
    internal class DataSourceInfoXmlSerializer
    {
        /// <summary>
        /// Element and attribute names are shared by the writer and the reader, so renaming one
        /// stops documents written under the old name from being read.
        /// </summary>
        private const string XmlDataSourcesElement = "dataSources";
        private const string XmlDataSourceElement = "dataSource";
        private const string XmlNameAttribute = "name";
        private const string XmlTypeAttribute = "type";
        private const string XmlDefaultDataSourceAttribute = "default";
        private const string XmlVersion = "1.0";
        private const string XmlEncoding = "utf-16";
        /// <summary>
        /// SerializeDataSources gives its elements this namespace, while SerializeDataSource
        /// creates its element with no namespace.
        /// </summary>
        private const string DataSourceSettingsNamespace = "http://www.belrotia.com/DataSourceSettings";

        /// <summary>
        /// Serializes the <paramref name="dataSources"/> into an <see cref="XmlDocument"/>.
        /// </summary>
        /// <param name="dataSources">Collection of <see cref="DataSourceInfo"/> that get serialized
        /// into the <see cref="XmlDocument"/>.</param>
        public XmlDocument SerializeDataSources(IEnumerable<DataSourceInfo> dataSources, string defaultDataSourceName)
        {
            if (dataSources == null)
                throw new ArgumentNullException(XmlDataSourcesElement);

            // A default name is required, and whitespace-only names are rejected as well as null
            // ones.
            if (string.IsNullOrWhiteSpace(defaultDataSourceName))
                throw new ArgumentNullException("defaultDataSourceName");

            var serializer = new JetXmlSerializer();
            var doc = new XmlDocument();
            var xmlDeclaration = doc.CreateXmlDeclaration(XmlVersion, XmlEncoding, null);
            var root = doc.CreateElement(XmlDataSourcesElement, DataSourceSettingsNamespace);
            root.SetAttribute(XmlDefaultDataSourceAttribute, defaultDataSourceName);
            // Stores the current thread culture's LCID as a number in an lcid attribute.
            root.SetAttribute("lcid", System.Threading.Thread.CurrentThread.CurrentCulture.LCID.ToString());
            doc.AppendChild(root);
            // The declaration is inserted after the root is appended, which places it ahead of the
            // root.
            doc.InsertBefore(xmlDeclaration, root);
            foreach (DataSourceInfo dataSource in dataSources)
            {
                XmlElement e = doc.CreateElement(XmlDataSourceElement, DataSourceSettingsNamespace);
                e.SetAttribute(XmlNameAttribute, dataSource.Name);
                e.SetAttribute(XmlTypeAttribute, dataSource.Type.ToString());
                // Name and type are set as attributes first, then JetXmlSerializer is handed the
                // document, the element and the source to write the rest.
                serializer.Serialize(doc, e, dataSource);
                root.AppendChild(e);
            }
            return doc;
        }

        public XElement SerializeDataSource(DataSourceInfo dataSource, IEnumerable<KeyValuePair<string,string>> attributes)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(XmlDataSourceElement);
            }
            if(attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }
        
            var serializer = new JetXmlSerializer();

            // A duplicate key among the caller's attributes makes XElement.Add throw.
            var e = new XElement(XmlDataSourceElement);
            foreach(var attr in attributes)
            {
                e.Add(new XAttribute(attr.Key, attr.Value));
            }
            serializer.Serialize(e, dataSource);

            return e;
        }

        /// <summary>
        /// Deserializes the <paramref name="xmlDocument"/> to an <see cref="IEnumerable&lt;DataSourceInfo&gt;"/>.
        /// </summary>
        public IEnumerable<DataSourceInfo> DeserializeDataSources(XmlDocument xmlDocument)
        {
            if (xmlDocument == null)
                throw new ArgumentNullException("xmlDocument");

            var serializer = new JetXmlSerializer();

            XmlElement rootElement = xmlDocument.DocumentElement;
            // A missing or childless root yields an empty sequence without any exception.
            if (rootElement != null && rootElement.ChildNodes.Count > 0)
            {
                // This is an iterator, so the culture switch happens on the first MoveNext rather
                // than at call time, and the finally block restores it when enumeration ends or
                // the enumerator is disposed.
                var originalThreadCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                JetXmlSerializer.SetThreadCulture(rootElement);                

                try
                {
                    foreach (XmlNode element in rootElement.ChildNodes)
                    {
                        // Non-element children such as comments are skipped. A dataSource element
                        // with no name attribute is also skipped, but an element with any other
                        // name throws from TryLoadDataSource.
                        if (element.NodeType == XmlNodeType.Element && TryLoadDataSource((XmlElement) element, out DataSourceInfo dataSource))
                        {
                            // Fills the instance that was created from the name and type
                            // attributes.
                            serializer.Deserialize(element, dataSource);
                            yield return dataSource;
                        }
                    }
                }
                finally
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = originalThreadCulture;
                }
            }
        }

        public DataSourceInfo DeserializeDataSourceInfo(string xml, DataSourceInfo info)
        {
            if (xml == null)
            {
                throw new ArgumentNullException("xml");
            }
            if (String.IsNullOrWhiteSpace(xml))
            {
                throw new ArgumentNullException("xml");
            }
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }


            var serializer = new JetXmlSerializer();
            var doc = new XmlDocument();
            doc.LoadXml(xml);

            XmlNode element = doc.FirstChild;

            serializer.Deserialize(element, info);

            // Returns the same instance that was passed in, now filled.
            return info;
        }

        /// <exception cref="BelroTiaException">The <paramref name="element"/> has an invalid format.</exception>
        private bool TryLoadDataSource(XmlElement element, out DataSourceInfo info)
        {
            info = null;
            // A wrong element name is a format error and throws, whereas a missing name attribute
            // only causes a skip.
            if (element == null || element.Name != XmlDataSourceElement)
            {
                throw new BelroTiaException(string.Format(SharedDataResources.CorruptDataSourceSettingsXmlDocumentMessage, Environment.NewLine, SharedDataResources.DataSourceElementDoesNotExistMessage));
            }

            string name = XmlUtility.GetStringAttributeValue(element.Attributes[XmlNameAttribute]);
            if (string.IsNullOrEmpty(name)) return false;

            var typeAttribute = element.Attributes[XmlTypeAttribute];
            // The new info carries only name and type; everything else comes from the later
            // Deserialize call.
            info = DataSourceInfo.Create(name, XmlUtility.GetEnumAttributeValue<DataSourceType>(typeAttribute), false);

            return true;
        }
    }
}
