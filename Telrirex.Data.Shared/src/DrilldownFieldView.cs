using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using Telrirex.Data.Shared.Resources;
using GartaDex;

namespace Telrirex.Data.Shared
{
    /// <summary>
    /// Object model for drilldown field view.
    /// </summary>
    internal class DrilldownFieldView
    {
        /// <summary>
        /// XML namespace for the field view.
        /// </summary>
        public const string XmlNamespace = "http://www.belrotia.com/jet.data";

        /// <summary>
        /// XML schema resource name for the field view.
        /// </summary>
        public const string SchemaResourceName = "DrilldownFieldViewSchema";

        /// <summary>
        /// XML start element.
        /// </summary>
        private const string XmlStartElement = "drilldownFieldView";

        /// <summary>
        /// Name attribute for the Xml element.
        /// </summary>
        private const string XmlNameAttribute = "name";

        /// <summary>
        /// Order attribute for the Xml element.
        /// </summary>
        private const string XmlOrderAttribute = "order";

        /// <summary>
        /// IsFixed attribute for the Xml element.
        /// </summary>
        private const string XmlIsFixedAttribute = "isFixed";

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
        /// Gets the name of the field.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the index order of the field.
        /// </summary>
        public int? Order { get; set; }

        /// <summary>
        /// Gets or sets if the column is fixed.
        /// </summary>
        public bool IsFixed { get; set; }

        /// <summary>
        /// Constructs the field view.
        /// </summary>
        /// <param name="fieldName">The name of the field.</param>
        public DrilldownFieldView(string fieldName)
        {
            // Null and empty names are both rejected, so Name is never empty.
            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentNullException("fieldName");
            }

            this.Name = fieldName;
        }

        /// <summary>
        /// Loads the field view from the given XML stream.
        /// </summary>
        /// <param name="reader">XML reader.</param>
        /// <returns>In memory representation of the field view stored in the stream.</returns>
        public static DrilldownFieldView Load(XmlReader reader)
        {
            XElement element = XElement.Load(reader);
            // Validation runs before any attribute is read, so schema errors surface as
            // DrilldownViewXmlSchemaValidationException.
            ValidateXmlElement(element);

            DrilldownFieldView view = new DrilldownFieldView(element.Attribute(XmlNameAttribute).Value);

            XAttribute orderAttribute = element.Attribute(XmlOrderAttribute);
            // A missing order attribute leaves Order null, meaning the field has no stored
            // position. A value outside the Int32 range makes Convert throw OverflowException.
            if (orderAttribute != null)
            {
                view.Order = Convert.ToInt32(orderAttribute.Value);
            }

            XAttribute isFixedAttribute = element.Attribute(XmlIsFixedAttribute);
            // A missing isFixed leaves the column unpinned (false). Convert.ToBoolean accepts
            // "true" and "false" in any case, which is what Write produces, but "1" or "0" throw
            // FormatException.
            if (isFixedAttribute != null)
            {
                view.IsFixed = Convert.ToBoolean(isFixedAttribute.Value);
            }

            return view;
        }

        /// <summary>
        /// Saves the field view into the given writer.
        /// </summary>
        /// <param name="writer">Text writer.</param>
        public void Write(XmlTextWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            XNamespace ns = XmlNamespace;
            XDeclaration declaration = new XDeclaration(XmlVersion, XmlEncoding, XmlStandAlone);
            XElement element = new XElement(ns + XmlStartElement);

            XAttribute namespaceAttribute = new XAttribute(XmlNamespaceAttribute, XmlNamespace);
            element.Add(namespaceAttribute);

            XAttribute nameAttribute = new XAttribute(XmlNameAttribute, this.Name);
            element.Add(nameAttribute);

            // Order is written only when set, so a null Order reads back as null. For example,
            // Order = 3 is written as order="3".
            if (this.Order.HasValue)
            {
                XAttribute orderAttribute = new XAttribute(XmlOrderAttribute, this.Order.Value);
                element.Add(orderAttribute);
            }

            // isFixed is always written, even when false.
            XAttribute isFixedAttribute = new XAttribute(XmlIsFixedAttribute, this.IsFixed);
            element.Add(isFixedAttribute);

            XDocument doc = new XDocument(declaration, element);

            writer.Formatting = Formatting.Indented;
            writer.Indentation = 1;
            writer.IndentChar = '\t';

            doc.WriteTo(writer);
        }

        /// <summary>
        /// Same attributes as Write, but with no declaration or xmlns attribute, so the element can
        /// be nested inside a table view document.
        /// </summary>
        public XElement ToElement()
        {
            XNamespace ns = XmlNamespace;
            XElement element = new XElement(ns + XmlStartElement);

            XAttribute nameAttribute = new XAttribute(XmlNameAttribute, this.Name);
            element.Add(nameAttribute);

            if (this.Order.HasValue)
            {
                XAttribute orderAttribute = new XAttribute(XmlOrderAttribute, this.Order.Value);
                element.Add(orderAttribute);
            }

            XAttribute isFixedAttribute = new XAttribute(XmlIsFixedAttribute, this.IsFixed);
            element.Add(isFixedAttribute);

            return element;
        }

        /// <summary>
        /// Identity is the field name alone. Order and IsFixed are ignored, so two views of one
        /// field with different positions or pinning are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            DrilldownFieldView other = (DrilldownFieldView)obj;

            return this.Name.IsEquivalentTo(other.Name);
        }

        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        /// <summary>
        /// Gets the field view schema stream
        /// </summary>
        /// <returns>Schema stream.</returns>
        private static Stream GetSchemaStream()
        {
            byte[] schema = SharedDataResources.ResourceManager.GetObject(DrilldownFieldView.SchemaResourceName) as byte[];
            if (schema == null)
            {
                throw new ArgumentException(String.Format("Schema '{0}' could not be loaded.", DrilldownFieldView.SchemaResourceName));
            }

            return new MemoryStream(schema);
        }

        /// <summary>
        /// Only the field schema is needed here, because a field view has no nested view elements.
        /// </summary>
        private static void ValidateXmlElement(XElement element)
        {
            XmlReader reader = XmlReader.Create(GetSchemaStream());
            try
            {
                XmlSchemaSet schemas = new XmlSchemaSet();
                schemas.Add(XmlNamespace, reader);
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
            }
        }
    }
}
