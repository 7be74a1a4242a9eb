using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;


namespace GartaDex
{
	/// <summary>
	/// Represents a collection of string objects.
	/// </summary>
	[Serializable]
	[DataContract]
    public class StringCollection : CollectionBase<string>
    {
		private const string XmlStartElement = "stringCollection";
		private const string XmlValueElement = "value";

		/// <summary>
		/// Initializes a new instance of the StringCollection class.
		/// </summary>
		public StringCollection()
		{
		}

		/// <summary>
		/// Initializes a new instance of the StringCollection class.
		/// </summary>
		public StringCollection(IEnumerable<string> items) : base(items)
		{
		}

		/// <summary>
		/// Clones the StringCollection object and returns the new instance.
		/// </summary>
		public StringCollection Clone()
        {
            var clone = new StringCollection();
            foreach (var s in this)
                clone.Add(s);
            return clone;
        }

        /// <summary>
        /// Writes this object to an Xml file as an Xml element.
        /// </summary>
        /// <param name="writer">The writer currently being used to write-out the Xml file.</param>
        public virtual void WriteXml(XmlWriter writer)
		{
            // Layout is <stringCollection><value>text</value>…</stringCollection>, which is the
            // shape LoadXml reads back.
            writer.WriteStartElement(XmlStartElement);

            foreach (var value in this)
			{
				writer.WriteElementString(XmlValueElement, value);
			}

			writer.WriteEndElement();
        }

        /// <summary>
        /// Reads this object from Xml.  This method is the opposite of WriteXml.
        /// </summary>
        /// <param name="element">The element to read from.</param>
        public virtual void LoadXml(XmlElement element)
		{
			// A null element, or one with a different name, is ignored. Matching values are
			// appended to the existing items rather than replacing them.
			if (element != null && element.Name == XmlStartElement)
			{
				foreach (XmlNode node in element.ChildNodes)
				{
					// Child nodes with any other name, including comments, are skipped.
					if (node.Name == XmlValueElement)
						this.Add(node.InnerText);
				}
			}
        }
    }
}
