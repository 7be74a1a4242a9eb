using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;


namespace Telrirex.Data.Shared.Nav
{
	/// <summary>
	/// Represents a dictionary of NAV fields details.
	/// </summary>
	[DataContract]
	[KnownType(typeof(NavFieldDetails))]
	[Obfuscation(Exclude = true)]
	internal class NavFieldDetailsDictionary : IEnumerable<NavFieldDetails>, IExtensibleDataObject
	{
		public const string XmlStartElement = "fields";

		/// <summary>
		/// Contains the NAV fields that are known to this dictionary.
		/// </summary>
		[DataMember]
		private Dictionary<string, NavFieldDetails> Fields
		{
			get; set;
		}

		public ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Initializes a new instance of the NavFieldDetailsDictionary class that is empty.
		/// </summary>
		public NavFieldDetailsDictionary()
		{
			Fields = new Dictionary<string, NavFieldDetails>();
		}

		/// <summary>
		/// Adds an entry with the provided field to the fields dictionary.
		/// </summary>
		/// <param name="field">The value of the field's table to add.</param>
		public void Add(NavFieldDetails field)
		{
			if (field == null)
			{
				throw new ArgumentNullException("field");
			}
			// Duplicates are rejected with a clear message instead of letting Dictionary.Add throw
			// its generic one.
			if (Fields.ContainsKey(field.Name))
			{
				throw new ArgumentException(string.Format("A field with the name '{0}' already exists in the dictionary.", field.Name));
			}
			Fields.Add(field.Name, field);
		}

		/// <summary>
		/// Tries searching for a NAV field with the provided name.
		/// </summary>
		/// <param name="name">The name of the field to look for.</param>
		/// <param name="field">If found, this param will contain the NAV field.</param>
		/// <returns>True if field was found, false otherwise.</returns>
		public bool TryFindField(string name, out NavFieldDetails field)
		{
			return Fields.TryGetValue(name, out field);
		}

		/// <summary>
		/// Loads the received XML in the NAV fields dictionary.
		/// </summary>
		/// <param name="element">The element containing the XML to be loaded.</param>
		public void LoadXml(XmlElement element)
		{
			if (element != null && element.Name == XmlStartElement)
			{
				// Every child is cast to XmlElement, so a comment or text node among the fields
				// throws InvalidCastException.
				foreach (XmlNode node in element.ChildNodes)
				{
					NavFieldDetails field = NavFieldDetails.LoadXml((XmlElement)node);
					if (field != null)
					{
						// Unlike Add, this calls the dictionary directly, so a duplicate name in
						// the XML throws the dictionary's own ArgumentException.
						Fields.Add(field.Name, field);
					}
				}
			}
		}

		/// <summary>
		/// Writes the field details to an Xml file.
		/// </summary>
		/// <param name="writer">The XmlWriter where to write the field details.</param>
		public void WriteXml(XmlWriter writer)
		{
			// An empty dictionary writes nothing, not even an empty fields element.
			if (writer != null && Fields.Count > 0)
			{
				writer.WriteStartElement(XmlStartElement);
				// Output order follows the dictionary's enumeration order, which Dictionary does
				// not guarantee to be insertion order.
				foreach (NavFieldDetails field in this)
				{
					field.WriteXml(writer);
				}
				writer.WriteEndElement();
			}
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			NavFieldDetailsDictionary compareTo = (NavFieldDetailsDictionary)obj;
			if (Fields.Count != compareTo.Fields.Count)
			{
				return false;
			}

			foreach (KeyValuePair<string, NavFieldDetails> item in Fields)
			{
				NavFieldDetails fieldDetails;
				// Fields are matched by name key, so the comparison does not depend on enumeration
				// order.
				if (!compareTo.Fields.TryGetValue(item.Key, out fieldDetails))
				{
					return false;
				}

				if (!item.Value.Equals(fieldDetails))
				{
					return false;
				}
			}

			return true;
		}

		public override int GetHashCode()
		{
			int result = 0;

			// XOR of the pairs keeps the result independent of enumeration order; an empty
			// dictionary hashes to 0.
			foreach (KeyValuePair<string, NavFieldDetails> item in Fields)
			{
				result = result ^ item.GetHashCode();
			}

			return result;
		}

		#region IEnumerable<NavFieldDetails> Members

		/// <summary>
		/// Gets the enumerator for field details stored in the dictionary.
		/// </summary>
		/// <returns>Enumerable list of field details.</returns>
		public IEnumerator<NavFieldDetails> GetEnumerator()
		{
			return Fields.Values.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Gets the enumerator for field details stored in the dictionary.
		/// </summary>
		/// <returns>Enumerable list of field details.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
