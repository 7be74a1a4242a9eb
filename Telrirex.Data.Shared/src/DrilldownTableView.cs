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
    /// Object model for drilldown table view.
    /// </summary>
    internal class DrilldownTableView : CollectionBase<DrilldownFieldView>
    {
        /// <summary>
        /// XML namespace for the table view.
        /// </summary>
        public const string XmlNamespace = "http://www.belrotia.com/jet.data";

        /// <summary>
        /// Resource name for the XML schema.
        /// </summary>
        public const string SchemaResourceName = "DrilldownTableViewSchema";

        /// <summary>
        /// XML start element.
        /// </summary>
        private const string XmlStartElement = "drilldownTableView";

        /// <summary>
        /// XML element for field views.
        /// </summary>
        private const string XmlFieldViewsElement = "drilldownFieldViews";

        /// <summary>
        /// XML attribute for name.
        /// </summary>
        private const string XmlNameAttribute = "name";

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
        /// Gets the name of the associated table.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Constructs the table view.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        public DrilldownTableView(string tableName)
            : this(tableName, new DrilldownFieldView[0])
        {
        }

        /// <summary>
        /// Constructs the table view.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="fields">Sequence of field views.</param>
        public DrilldownTableView(string tableName, IEnumerable<DrilldownFieldView> fields)
            : base(fields)
        {
            // Null and empty names are both rejected, so Name is never empty.
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            this.Name = tableName;
        }

        /// <summary>
        /// Loads the table view from the specified stream.
        /// </summary>
        /// <param name="reader">XML reader object.</param>
        /// <returns>In-memory representation of the table view.</returns>
        /// <exception cref="DrilldownViewXmlSchemaValidationException">Thrown if the table view element doesn't match the XML schema</exception>
        public static DrilldownTableView Load(XmlReader reader)
        {
            XElement element = XElement.Load(reader);
            // Validated before the name attribute is read. The nested field views are checked here
            // and again individually by DrilldownFieldView.Load.
            ValidateXmlElement(element);

            DrilldownTableView view = new DrilldownTableView(element.Attribute(XmlNameAttribute).Value);

            // Field elements sit inside the field-views container. They are added in document
            // order, which is the order Write emits them in.
            element.Elements()
                   .SelectMany(fieldViews => fieldViews.Elements(), (fieldViews, field) => DrilldownFieldView.Load(field.CreateReader()))
                   .ForEach(view.Add);

            return view;
        }

        /// <summary>
        /// Writes the current table view to the specified text writer.
        /// </summary>
        /// <param name="writer">Text writer to write to.</param>
        public void Write(XmlTextWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            XNamespace ns = XmlNamespace;
            // The xmlns attribute matches ns, so the namespace is declared once as the default and
            // the nested field elements inherit it.
            XDocument doc = new XDocument(
                new XDeclaration(XmlVersion, XmlEncoding, XmlStandAlone),
                new XElement(ns + XmlStartElement,
                    new XAttribute(XmlNamespaceAttribute, XmlNamespace),
                    new XAttribute(XmlNameAttribute, this.Name),
                    new XElement(ns + XmlFieldViewsElement,
                        from field in this select field.ToElement())
                    )
                );

            // These settings change the caller's writer and stay in effect after this returns.
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 1;
            writer.IndentChar = '\t';

            doc.WriteTo(writer);
        }

        /// <summary>
        /// Same structure as Write without the declaration or xmlns attribute, so it can nest under
        /// a data source view.
        /// </summary>
        public XElement ToElement()
        {
            XNamespace ns = XmlNamespace;
            return new XElement(ns + XmlStartElement,
                new XAttribute(XmlNameAttribute, this.Name),
                new XElement(ns + XmlFieldViewsElement,
                    from field in this select field.ToElement())
                );
        }

        /// <summary>
        /// Requires the exact same runtime type, an equivalent name and equal field collections
        /// from the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            DrilldownTableView other = (DrilldownTableView)obj;

            return Name.IsEquivalentTo(other.Name) && base.Equals(other);
        }

        public override int GetHashCode()
        {
            // XOR with 0 has no effect. The hash combines the collection hash and the name hash.
            return 0 ^ base.GetHashCode() ^ this.Name.GetHashCode();
        }

        /// <summary>
        /// Gets the drilldown table view schema stream
        /// </summary>
        /// <returns>Schema stream.</returns>
        private static Stream GetSchemaStream()
        {
            byte[] schema = SharedDataResources.ResourceManager.GetObject(DrilldownTableView.SchemaResourceName) as byte[];
            if (schema == null)
            {
                throw new ArgumentException(String.Format("Schema '{0}' could not be loaded.", DrilldownTableView.SchemaResourceName));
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
        /// The field schema is compiled alongside the table schema in the same namespace so that
        /// nested field views validate in this one pass.
        /// </summary>
        private static void ValidateXmlElement(XElement element)
        {
            XmlReader reader = XmlReader.Create(GetSchemaStream());
            XmlReader fieldReader = XmlReader.Create(GetFieldViewSchemaStream());
            try
            {
                XmlSchemaSet schemas = new XmlSchemaSet();
                schemas.Add(XmlNamespace, reader);
                schemas.Add(XmlNamespace, fieldReader);
                schemas.Compile();

                var qualifiedName = new XmlQualifiedName(XmlStartElement, XmlNamespace);
                element.Validate(schemas.GlobalElements[qualifiedName], schemas, (sender, args) =>
                {
                // Throws on the first warning or error reported during validation.
                throw new DrilldownViewXmlSchemaValidationException("Loading drilldown views failed due to invalid XML schema.", args.Exception);
                });
            }
            finally
            {
                reader.Close();
                fieldReader.Close();
            }
        }
    }
}
