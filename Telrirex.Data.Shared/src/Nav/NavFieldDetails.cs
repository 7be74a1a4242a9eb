using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using GartaDex;


namespace Telrirex.Data.Shared.Nav
{
	/// <summary>
	/// Represents a NAV application object field.
	/// </summary>
	[DebuggerDisplay("{Number}:{Name}")]
	[DataContract]
	[Obfuscation(Exclude = true)]
	internal class NavFieldDetails : IExtensibleDataObject
	{
		private const string XmlStartElement = "field";
		private const string XmlNumberAttribute = "number";
		private const string XmlNameAttribute = "name";

		private const string XmlCalcFormulaTableAttribute = "calcFormulaTable";

		/// <summary>
		/// Gets the field number.
		/// </summary>
		[DataMember]
		public int Number
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the field name.
		/// </summary>
		[DataMember]
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the field calculation formula.
		/// </summary>
		public NavCalcFormulaCollection CalcFormula
		{
			get
			{
				// The collection is created on first read, so callers and Equals never see null
				// even when deserialization left the field unset.
				if (myCalcFormula == null)
				{
					myCalcFormula = new NavCalcFormulaCollection();
				}
				return myCalcFormula;
			}
		}
	
		/// <summary>
		/// Gets the field used fields.
		/// </summary>
		public NavUsedFieldCollection UsedFields
		{
			get
			{
				if (myUsedFields == null)
				{
					myUsedFields = new NavUsedFieldCollection();
				}
				return myUsedFields;
			}
		}

		/// <summary>
		/// Gets the field table relations.
		/// </summary>
		public NavTableRelationCollection TableRelations
		{
			get
			{
				if (myTableRelations == null)
				{
					myTableRelations = new NavTableRelationCollection();
				}
				return myTableRelations;
			}
		}

		/// <summary>
		/// These backing fields, not the lazy properties, are the data members, so a field
		/// serialized without collections comes back with nulls that the getters then replace.
		/// </summary>
		[DataMember]
		private NavTableRelationCollection myTableRelations;

		[DataMember]
		private NavUsedFieldCollection myUsedFields;

		[DataMember]
		private NavCalcFormulaCollection myCalcFormula;

		/// <summary>
		/// Gets the name of the main table used by the field's CalcFormula. Can be null if the field doesn't use a FlowField.
		/// </summary>
		[DataMember]
		public string CalcFormulaTable
		{
			get;
			set;
		}

		/// <summary>
		/// Instantiates a new NavFieldDetails object that represents a NAV application object field.
		/// </summary>
		/// <param name="number">The field number.</param>
		/// <param name="name">The field name.</param>
		public NavFieldDetails(int number, string name)
		{
			// The parameter name passed here is the constant "name", which matches the argument
			// name only because the XML attribute uses the same word.
			if (name == null)
			{
				throw new ArgumentNullException(XmlNameAttribute);
			}
			if (name == string.Empty)
			{
				throw new ArgumentException("The field name cannot be empty.");
			}
			// Field numbers start at 1; zero or a negative number is rejected, so XML with a
			// missing or zero number attribute makes LoadXml throw.
			if (number <= 0)
			{
				throw new ArgumentException("The field number must be greater than 0.");
			}

			Number = number;
			Name = name;
			// Starts as empty rather than null so Equals and GetHashCode can call methods on it
			// without a null check.
			CalcFormulaTable = string.Empty;
		}


		public NavFieldDetails(int number, string name, NavCalcFormulaCollection calcFormula, NavUsedFieldCollection usedFields, NavTableRelationCollection tableRelations, string calcFormulaTable)
			:this(number, name)
		{
			// The collections are stored as given, not copied; passing null leaves the lazy
			// getters to create empty ones later.
			myCalcFormula = calcFormula;
			myUsedFields = usedFields;
			myTableRelations = tableRelations;
			CalcFormulaTable = calcFormulaTable;			
		}

		public ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Checks if the obj param is equal to the current one.
		/// </summary>
		/// <param name="obj">The object to compare to.</param>
		/// <returns>True if equal, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			NavFieldDetails compareTo = (NavFieldDetails)obj;

			if (Number != compareTo.Number)
			{
				return false;
			}

			if (!Name.Equals(compareTo.Name))
			{
				return false;
			}

			// Comparing through the properties forces both sides to create their collections, so a
			// null collection and an empty one compare as equal.
			if (!CalcFormula.Equals(compareTo.CalcFormula))
			{
				return false;
			}

			if (!UsedFields.Equals(compareTo.UsedFields))
			{
				return false;
			}

			if (!TableRelations.Equals(compareTo.TableRelations))
			{
				return false;
			}

			// CalcFormulaTable is compared with IsEquivalentTo, and GetHashCode hashes it ignoring
			// case the same way; keep the two consistent if either changes.
			if (!CalcFormulaTable.IsEquivalentTo(compareTo.CalcFormulaTable))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets the hash code of the current object.
		/// </summary>
		/// <returns>The hash code value.</returns>
		public override int GetHashCode()
		{
			// A null CalcFormulaTable is hashed as an empty one, ignoring case as Equals does.
			return 0 ^ Number.GetHashCode() ^ Name.GetHashCode() ^ CalcFormula.GetHashCode() ^
				UsedFields.GetHashCode() ^ TableRelations.GetHashCode() ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode(CalcFormulaTable ?? string.Empty);
		}

		/// <summary>
		/// Loads the field details from the received XML.
		/// </summary>
		/// <param name="element">The XML element containing the field details</param>
		/// <returns>A new instance of the NavFieldDetails object created with the received XML.</returns>
		public static NavFieldDetails LoadXml(XmlElement element)
		{
			// Returns null for a null element or one with another name, so callers can pass every
			// child node and skip the ones that are not fields.
			if (element != null && element.Name == XmlStartElement)
			{
				int number = XmlUtility.GetIntAttributeValue(element.Attributes[XmlNumberAttribute]);
				string name = XmlUtility.GetStringAttributeValue(element.Attributes[XmlNameAttribute]);
				string calcFormulaTable = XmlUtility.GetStringAttributeValue(element.Attributes[XmlCalcFormulaTableAttribute]);

				// The table attribute is set after construction because the constructor always
				// resets it to empty.
				var field = new NavFieldDetails(number, name) { CalcFormulaTable = calcFormulaTable };
				// Children are matched by name and any unknown child is skipped; a repeated child
				// is loaded again into the same collection.
				foreach (XmlNode node in element.ChildNodes)
				{
					if (node.Name == "calcFormula")
					{
						field.CalcFormula.LoadXml((XmlElement)node);
					}
					if (node.Name == "usedFields")
					{
						((StringCollection)field.UsedFields).LoadXml((XmlElement)node);
					}
					if (node.Name == "tableRelations")
					{
						// The field name is passed on so that relations without their own field
						// attribute take this field's name.
						field.TableRelations.LoadXml((XmlElement)node, name);
					}
				}
				return field;
			}

			return null;
		}

		/// <summary>
		/// Writes the current field details to an XML.
		/// </summary>
		/// <param name="writer">The XmlWriter where to write the XML.</param>
		public void WriteXml(XmlWriter writer)
		{
			if (writer != null)
			{
				writer.WriteStartElement(XmlStartElement);
				// Number.ToString uses the current culture, and LoadXml reads it back through
				// GetIntAttributeValue.
				writer.WriteAttributeString(XmlNumberAttribute, Number.ToString());
				writer.WriteAttributeString(XmlNameAttribute, Name);
				// The attribute is always written, even when empty, so LoadXml finds it on the
				// next load.
				writer.WriteAttributeString(XmlCalcFormulaTableAttribute, CalcFormulaTable);

				// Each collection writes its own wrapper element and child order here sets the
				// order in the file.
				CalcFormula.WriteXml(writer);
				((StringCollection)UsedFields).WriteXml(writer);
				TableRelations.WriteXml(writer);

				writer.WriteEndElement();
			}
		}
	}
}
