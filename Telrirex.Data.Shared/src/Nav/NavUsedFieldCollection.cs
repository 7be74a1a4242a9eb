/*
 * Stores the names of used fields and reads or writes them as a "usedFields" element. It has one
 * "usedField" child per name, with the name in its "name" attribute. Storage, Add, Count and List
 * come from FieldCollection.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

using GartaDex;

using XmlUtility = GartaDex.XmlUtility;

namespace Telrirex.Data.Shared.Nav
{
    [DataContractAttribute]
    [Obfuscation(Exclude = true)]
    internal class NavUsedFieldCollection : FieldCollection
    {
        public const string XmlStartElement = "usedFields";

        private const string XmlUsedFieldElement = "usedField";

        private const string XmlFieldNameAttribute = "name";

        public NavUsedFieldCollection() : this(null)
        {
        }

        public NavUsedFieldCollection(IEnumerable<string> fields) : base(fields)
        {
        }

        public override void LoadXml(XmlElement element)
        {
            if (element == null || element.Name != XmlStartElement)
            {
                return;
            }

            // Child element names are not checked, so the name attribute of every child is read. A
            // non-element child such as a comment has null Attributes, and the null-conditional
            // passes null on instead of throwing.
            foreach (var item in element.ChildNodes)
            {
                var fieldElement = (XmlNode)item;
                var attribute = fieldElement.Attributes?[XmlFieldNameAttribute];
                Add(XmlUtility.GetStringAttributeValue(attribute));
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // An empty collection writes nothing, not even the "usedFields" element.
            if (writer == null || Count <= 0)
            {
                return;
            }

            writer.WriteStartElement(XmlStartElement);

            foreach (var item in List)
            {
                writer.WriteStartElement(XmlUsedFieldElement);
                writer.WriteAttributeString(XmlFieldNameAttribute, item);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
