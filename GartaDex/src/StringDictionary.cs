using System.Collections.Generic;
using System.Runtime.Serialization;
using System;
using System.Xml;


namespace GartaDex
{
	/// <summary>
	/// Represents a case-insensitive dictionary of string keys and values.
	/// </summary>
	[Serializable]
	[DataContract]
    internal class StringDictionary : DictionaryBase<string, string>
    {
        #region Constructors
		/// <summary>
		/// Both constructors use a current-culture, case-insensitive comparer, so "Key" and "KEY"
		/// address the same entry.
		/// </summary>
		private const string XmlStartElement = "stringDictionary";
		private const string XmlValueElement = "value";
		private const string XmlKeyAttribute = "key";

		/// <summary>
		/// Initializes a new instance of the StringDictionary class.
		/// </summary>
		public StringDictionary() : base(StringComparer.CurrentCultureIgnoreCase)
		{
		}

		/// <summary>
		/// Initializes a new instance of the StringDictionary class.
		/// </summary>
		public StringDictionary(IEnumerable<KeyValuePair<string,string>> values) : base(values, StringComparer.CurrentCultureIgnoreCase)
		{
		}

		/// <summary>
		/// Clones the StringDictionary object and returns the new instance.
		/// </summary>
		public StringDictionary Clone()
        {
			// The default constructor gives the clone the same case-insensitive comparer.
			var clone = new StringDictionary();
			foreach (var item in this)
				clone.Add(item);

            return clone;
        }
		#endregion

		#region Xml Methods

		/// <summary>
		/// Writes this object to an Xml file as an Xml element.
		/// </summary>
		/// <param name="writer">The writer currently being used to write-out the Xml file.</param>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(XmlStartElement);

			foreach (var kvp in this)
			{
				writer.WriteStartElement(XmlValueElement);

				// Each entry becomes <value key="k">v</value>. LoadXml reads the key from the
				// attribute and the value from the inner text.
				writer.WriteAttributeString(XmlKeyAttribute, kvp.Key);
				writer.WriteValue(kvp.Value);

				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}


		/// <summary>
		/// Reads this object from Xml.  This method is the opposite of WriteXml.
		/// </summary>
		/// <param name="element">The element to read from.</param>
		public void LoadXml(XmlElement element)
		{
			if (element != null && element.Name == XmlStartElement)
			{
				foreach (XmlNode node in element.ChildNodes)
				{
					if (node.Name == XmlValueElement)
					{
						// Assumes any child named "value" is an element.
						var valueElement = (XmlElement)node;

						// A missing key attribute yields an empty key rather than null.
						var key = valueElement.GetAttribute(XmlKeyAttribute);
						// Entries are added on top of whatever the dictionary already holds.
						this.Add(key, valueElement.InnerText);
					}
				}
			}
		}

        #endregion
    }
}
