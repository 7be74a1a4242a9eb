/*
 * Describes one table as read from and written to a "table" XML element: a positive number, a
 * non-empty name, a field dictionary, table-level relations and two optional form ids. LoadXml
 * builds the object through the validating constructor and hands child elements to the relation
 * and field collections. If any table-level field relation still has no Field, it then copies
 * field names in from the relations declared on individual fields. WriteXml writes the same shape
 * back, and Equals compares every one of these parts.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

using XmlUtility = GartaDex.XmlUtility;

namespace Telrirex.Data.Shared.Nav
{
    #region NavTableDetails Class

    [Obfuscation(Exclude = true)]
    [DebuggerDisplay("{Number}:{Name}")]
    [DataContractAttribute]
    internal class NavTableDetails : IExtensibleDataObject
    {
        #region Class Data Members

        public const string XmlStartElement = "table";

        public const string XmlNameAttribute = "name";
        private const string XmlNumberAttribute = "number";

        private const string XmlDrilldownFormElement = "drilldownForm";

        private const string XmlLookupFormElement = "lookupForm";

        #endregion

        #region Class Properties and Initialization

        /// <summary>
        /// The constructor does not set this field. The TableRelations getter creates it on first
        /// use. A data-contract deserialization does not run constructors, so the field can also
        /// arrive null.
        /// </summary>
        [DataMemberAttribute]
        private NavTableRelationCollection myTableRelations;

        [DataMemberAttribute]
        private string myLookupFormId;

        [DataMemberAttribute]
        private string myDrilldownFormId;

        public int Number { get; private set; }

        public string Name { get; private set; }

        [DataMemberAttribute]
        public NavFieldDetailsDictionary Fields { get; private set; }

        public NavTableRelationCollection TableRelations
        {
            get
            {
                return myTableRelations ?? (myTableRelations = new NavTableRelationCollection());
            }
        }

        /// <summary>
        /// This getter never returns null. A null backing value, from the setter or from
        /// deserialization, becomes an empty string on read. That lets Equals and GetHashCode call
        /// string methods on it without a check.
        /// </summary>
        public string LookupFormId
        {
            get
            {
                return myLookupFormId ?? (myLookupFormId = string.Empty);
            }
            set
            {
                myLookupFormId = value;
            }
        }

        public string DrilldownFormId
        {
            get
            {
                return myDrilldownFormId ?? (myDrilldownFormId = string.Empty);
            }
            set
            {
                myDrilldownFormId = value;
            }
        }

        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The checks run in this order: null name, empty name, number not positive. For example, a
        /// call with a null name and number 0 reports the null name.
        /// </summary>
        public NavTableDetails(int number, string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(XmlNameAttribute);
            }

            if (name == string.Empty)
            {
                throw new ArgumentException("The table name cannot be empty.");
            }

            if (number <= 0)
            {
                throw new ArgumentException("The table number must be greater than 0.");
            }

            Number = number;
            Name = name;
            Fields = new NavFieldDetailsDictionary();
        }

        #endregion

        #region Class Methods

        /// <summary>
        /// The runtime types must match, so a derived instance never equals a base one. Relations
        /// and fields are compared through their own Equals, so any order rules come from those
        /// types.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var myInfo = (NavTableDetails)obj;

            if (Number != myInfo.Number)
            {
                return false;
            }

            if (Name.Equals(myInfo.Name) == false)
            {
                return false;
            }

            if (TableRelations.Equals(myInfo.TableRelations) == false)
            {
                return false;
            }

            if (Fields.Equals(myInfo.Fields) == false)
            {
                return false;
            }

            return LookupFormId.Equals(myInfo.LookupFormId) && DrilldownFormId.Equals(myInfo.DrilldownFormId);
        }

        /// <summary>
        /// The hash XORs the same parts that Equals compares, so equal tables hash alike as long as
        /// each part's hash agrees with its own Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 0
                ^ Number.GetHashCode()
                ^ Name.GetHashCode()
                ^ TableRelations.GetHashCode()
                ^ LookupFormId.GetHashCode()
                ^ DrilldownFormId.GetHashCode()
                ^ Fields.GetHashCode();
        }

        /// <summary>
        /// A null or differently named element returns null. If the number attribute yields 0 or
        /// less, or the name is missing or empty, the constructor throws out of this method.
        /// </summary>
        public static NavTableDetails LoadXml(XmlElement element)
        {
            if (element == null || element.Name != XmlStartElement)
            {
                return null;
            }

            var tableNumber = XmlUtility.GetIntAttributeValue(element.Attributes[XmlNumberAttribute]);
            var tableName = XmlUtility.GetStringAttributeValue(element.Attributes[XmlNameAttribute]);

            var tableDetails = new NavTableDetails(tableNumber, tableName);

            // Children may come in any order, and unknown names are ignored. A repeated
            // tableRelations or fields child is passed to the same collection's LoadXml again.
            foreach (var item in element.ChildNodes)
            {
                var childElement = (XmlNode)item;

                if (childElement.Name == "tableRelations")
                {
                    tableDetails.TableRelations.LoadXml((XmlElement)childElement);
                }

                if (childElement.Name == "fields")
                {
                    tableDetails.Fields.LoadXml((XmlElement)childElement);
                }

                if (childElement.Name == XmlDrilldownFormElement)
                {
                    // The indexer reads the first drilldownForm child of the table element, not
                    // the current child. The same holds for lookupForm below.
                    tableDetails.DrilldownFormId = XmlUtility.GetStringElementValue(element[XmlDrilldownFormElement]);
                }

                if (childElement.Name == XmlLookupFormElement)
                {
                    tableDetails.LookupFormId = XmlUtility.GetStringElementValue(element[XmlLookupFormElement]);
                }
            }

            if (ShouldSetTableTableRelationFields(tableDetails))
            {
                SetTableTableRelationFields(tableDetails);
            }

            return tableDetails;
        }

        /// <summary>
        /// Pairs each table relation with each of its field relations and returns true at the first
        /// pair whose Field is null or empty.
        /// </summary>
        private static bool ShouldSetTableTableRelationFields(NavTableDetails table)
        {
            return table.TableRelations
                .SelectMany(t => t.FieldRelations, (t, f) => new { t, f })
                .Where(e => string.IsNullOrEmpty(e.f.Field))
                .Select(e => e.f)
                .Any();
        }

        /// <summary>
        /// For each field and each relation declared on that field, this finds the table-level
        /// relations with the same name. It then sets the field's name into their field relations
        /// that have a matching RelatedField and an empty Field. Example: table relation "Customer"
        /// holds RelatedField "No." with no Field. Field "Customer No." declares relation
        /// "Customer" with RelatedField "No.", so the table-level Field becomes "Customer No.".
        /// </summary>
        private static void SetTableTableRelationFields(NavTableDetails table)
        {
            foreach (var tableDetails in table.Fields)
            {
                foreach (var tableRelation in tableDetails.TableRelations)
                {
                    var tableRelations = table.TableRelations.Where(t => t.Name == tableRelation.Name);
                    foreach (var fieldRelation in tableRelation.FieldRelations)
                    {
                        // The query runs again for each field relation. A Field that is already
                        // filled fails the empty filter, so when several fields match, the first
                        // one in Fields order wins.
                        foreach (var relation in tableRelations
                            .SelectMany(t => t.FieldRelations, (t, f) => new { t, f })
                            .Where(e => e.f.RelatedField == fieldRelation.RelatedField)
                            .Select(e => e.f)
                            .Where(relation => string.IsNullOrEmpty(relation.Field)))
                        {
                            relation.Field = tableDetails.Name;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null writer writes nothing. An empty form id is not written, and on reading it back
        /// the getter returns an empty string. The form elements come before the relation and field
        /// collections.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartElement(XmlStartElement);
            writer.WriteAttributeString(XmlNumberAttribute, Number.ToString());
            writer.WriteAttributeString(XmlNameAttribute, Name);

            if (string.IsNullOrEmpty(DrilldownFormId) == false)
            {
                writer.WriteElementString(XmlDrilldownFormElement, DrilldownFormId);
            }

            if (string.IsNullOrEmpty(LookupFormId) == false)
            {
                writer.WriteElementString(XmlLookupFormElement, LookupFormId);
            }

            TableRelations.WriteXml(writer);

            Fields.WriteXml(writer);

            writer.WriteEndElement();
        }

        #endregion
    }

    #endregion
}
