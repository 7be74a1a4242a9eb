using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using Telrirex.Data.Shared.Resources;
using GartaDex;

namespace Telrirex.Data.Shared
{
    /// <summary>
    /// Object model for a data source view.
    /// </summary>
    internal class DrilldownDataSourceView : CollectionBase<DrilldownTableView>
    {
        /// <summary>
        /// Resource name for the XML schema.
        /// </summary>
        private const string SchemaResourceName = "DrilldownDataSourceViewSchema";

        /// <summary>
        /// XML namespace for the saved form.
        /// </summary>
        private const string XmlNamespace = "http://www.belrotia.com/jet.data";

        /// <summary>
        /// XML Start element.
        /// </summary>
        private const string XmlStartElement = "drilldownDataSourceView";

        /// <summary>
        /// XML attribute for the data source name.
        /// </summary>
        private const string XmlDataSourceNameAttribute = "dataSourceName";

        /// <summary>
        /// XML element for table views.
        /// </summary>
        private const string XmlTableViewsElement = "drilldownTableViews";

        /// <summary>
        /// XML version.
        /// </summary>
        private const string XmlVersion = "1.0";

        /// <summary>
        /// XML encoding.
        /// </summary>
        private const string XmlEncoding = "utf-8";

        /// <summary>
        /// XML standalone.
        /// </summary>
        private const string XmlStandAlone = "no";

        /// <summary>
        /// XML namespace attribute.
        /// </summary>
        private const string XmlNamespaceAttribute = "xmlns";

        /// <summary>
        /// Gets the name of the associated data source.
        /// </summary>
        public string DataSourceName { get; private set; }

        /// <summary>
        /// Constructs the data source view.
        /// </summary>
        /// <param name="dataSourceName">Name of the data source.</param>
        public DrilldownDataSourceView(string dataSourceName)
            : this(dataSourceName, new DrilldownTableView[0])
        {
        }

        /// <summary>
        /// Constructs the data source view.
        /// </summary>
        /// <param name="dataSourceName">Name of the data source.</param>
        /// <param name="tables">Sequence of table views.</param>
        public DrilldownDataSourceView(string dataSourceName, IEnumerable<DrilldownTableView> tables)
            : base(tables)
        {
            // Null and empty names are both rejected, so every instance has a non-empty
            // DataSourceName. The exception's parameter name is the XML attribute name.
            if (string.IsNullOrEmpty(dataSourceName))
            {
                throw new ArgumentNullException(XmlDataSourceNameAttribute);
            }

            this.DataSourceName = dataSourceName;
        }

        /// <summary>
        /// Loads the data source view from the specified stream.
        /// </summary>
        /// <param name="reader">XML reader from which to read data.</param>
        /// <returns>In-memory representation of the data source view.</returns>
        /// <exception cref="DrilldownViewXmlSchemaValidationException">Thrown if the XML doesn't meet schema requirements.</exception>
        public static DrilldownDataSourceView Load(XmlReader reader)
        {
            // The whole element is validated before any attribute is read, so malformed input
            // fails with DrilldownViewXmlSchemaValidationException rather than partway through
            // building the view.
            XElement element = XElement.Load(reader);
            ValidateXmlElement(element);
            var dataSourceView = new DrilldownDataSourceView(element.Attribute(XmlDataSourceNameAttribute).Value);

            // Root children are the table-views containers, and their children are the table
            // elements. Each table is loaded through DrilldownTableView.Load, which validates it
            // again on its own. ToList loads every table before any is added, and they are added
            // in document order.
            element.Elements().SelectMany(tableViews => tableViews.Elements(), (tableViews, table) => DrilldownTableView.Load(table.CreateReader()))
                              .ToList()
                              .ForEach(dataSourceView.Add);

            return dataSourceView;
        }

        /// <summary>
        /// Writes the current data source view to the specified text writer.
        /// </summary>
        /// <param name="writer">Text writer to write to.</param>
        public void Write(XmlTextWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The explicit xmlns attribute matches ns, so the namespace is written once as the
            // default and the nested elements need no prefix. Load validates against this same
            // namespace, so output only reads back if it stays here.
            XNamespace ns = XmlNamespace;
            XDocument doc = new XDocument(
                new XDeclaration(XmlVersion, XmlEncoding, XmlStandAlone),
                new XElement(ns + XmlStartElement,
                    new XAttribute(XmlNamespaceAttribute, XmlNamespace),
                    new XAttribute(XmlDataSourceNameAttribute, this.DataSourceName),
                    new XElement(ns + XmlTableViewsElement,
                        from table in this select table.ToElement())
                    )
                );

            // These settings change the caller's writer and stay in effect after this returns: one
            // tab per nesting level.
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 1;
            writer.IndentChar = '\t';

            doc.WriteTo(writer);
        }

        /// <summary>
        /// Only an object of exactly the same runtime type can be equal. The name and the base
        /// collection comparison must both agree.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            DrilldownDataSourceView other = (DrilldownDataSourceView)obj;

            return DataSourceName.IsEquivalentTo(other.DataSourceName) && base.Equals(other);
        }

        public override int GetHashCode()
        {
            // XOR with 0 has no effect. The hash combines the collection hash and the name hash.
            return 0 ^ base.GetHashCode() ^ DataSourceName.GetHashCode();
        }

        /// <summary>
        /// Gets the data source view schema stream
        /// </summary>
        /// <returns>Schema stream.</returns>
        private static Stream GetSchemaStream()
        {
            // The resource must be stored as a byte array. If it is missing or of another type, an
            // ArgumentException naming the resource is thrown.
            byte[] schema = SharedDataResources.ResourceManager.GetObject(SchemaResourceName) as byte[];
            if (schema == null)
            {
                throw new ArgumentException(String.Format("Schema '{0}' could not be loaded.", SchemaResourceName));
            }

            return new MemoryStream(schema);
        }

        /// <summary>
        /// Gets the field view schema stream.
        /// </summary>
        /// <returns>Schema stream.</returns>
        private static Stream GetFieldViewSchemaStream()
        {
            byte[] schema = SharedDataResources.ResourceManager.GetObject(DrilldownFieldView.SchemaResourceName) as byte[];
            if (schema == null)
            {
                throw new ArgumentException(String.Format("Schema '{0}' could not be loaded.", DrilldownFieldView.SchemaResourceName));
            }

            return new MemoryStream(schema);
        }

        /// <summary>
        /// Gets the table view schema stream.
        /// </summary>
        /// <returns>Schema stream.</returns>
        private static Stream GetTableViewSchemaStream()
        {
            byte[] schema = SharedDataResources.ResourceManager.GetObject(DrilldownTableView.SchemaResourceName) as byte[];
            if (schema == null)
            {
                throw new ArgumentException(String.Format("Schema '{0}' could not be loaded.", DrilldownTableView.SchemaResourceName));
            }

            return new MemoryStream(schema);
        }

        private static void ValidateXmlElement(XElement element)
        {
            // All three schemas share one target namespace and are compiled into one set, so the
            // whole tree, down to field views, is checked in this single pass.
            XmlReader reader = XmlReader.Create(GetSchemaStream());
            XmlReader tableView = XmlReader.Create(GetTableViewSchemaStream());
            XmlReader fieldView = XmlReader.Create(GetFieldViewSchemaStream());
            try
            {
                XmlSchemaSet schemas = new XmlSchemaSet();
                schemas.Add(XmlNamespace, reader);
                schemas.Add(XmlNamespace, tableView);
                schemas.Add(XmlNamespace, fieldView);
                schemas.Compile();

                var qualifiedName = new XmlQualifiedName(XmlStartElement, XmlNamespace);
                // The handler throws for warnings as well as errors, so validation stops at the
                // first issue of either severity.
                element.Validate(schemas.GlobalElements[qualifiedName], schemas, (sender, args) =>
                {
                throw new DrilldownViewXmlSchemaValidationException("Loading drilldown views failed due to invalid XML schema.", args.Exception);
                });
            }
            finally
            {
                // The schema readers are closed whether compilation or validation succeeds or
                // throws.
                reader.Close();
                tableView.Close();
                fieldView.Close();
            }
        }
    }

    /// <summary>
    /// DrilldownViewXmlSchemaValidationException is thrown when a drilldown view has an invalid XML schema.
    /// </summary>
    [Serializable]
    internal class DrilldownViewXmlSchemaValidationException : BelroTiaException
    {
        public DrilldownViewXmlSchemaValidationException()
        {
        }

        public DrilldownViewXmlSchemaValidationException(string message) : base(message)
        {
        }

        public DrilldownViewXmlSchemaValidationException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor, used because the type is marked Serializable.
        /// </summary>
        protected DrilldownViewXmlSchemaValidationException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
