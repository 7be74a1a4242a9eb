using GartaDex;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Telrirex.Data.Shared
{
	/// <summary>
	/// Provides an enumerator object that contains special fields. Special fields can then be used to determine what fields the user sees.
	/// Provides methods and properties to access and manipulate the collection.
	/// </summary>
	[DataContract]
	internal class SpecialFieldCollection : CollectionBase<SpecialFieldInfo>
	{
		#region Constants

		private const string XmlSpecialFieldElement = "specialField";
		private const string XmlLinkSumFieldElement = "linkSumField";
		private const string XmlFlowFieldElement = "flowField";

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SpecialFieldCollection"/> class.
		/// </summary>
		public SpecialFieldCollection()
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="SpecialFieldCollection"/> class by using the specified collection of special fields.
		/// </summary>
		/// <param name="linkFields">The special fields to copy.</param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown when the <paramref name="linkFields"/> argument is <c>null</c>.
		/// </exception>
		public SpecialFieldCollection(System.Collections.Generic.IEnumerable<SpecialFieldInfo> linkFields)
			: base(linkFields)
		{
            // The base constructor runs before this check, so a null argument may fail inside the
            // base first.
            if (linkFields == null)
            {
                throw new ArgumentNullException("linkFields");
            }
		}

		#endregion

		#region Methods

	    /// <summary>
	    /// Creates a shallow copy of the link field collection.
	    /// </summary>
	    /// <returns>Returns a link field collection.</returns>
	    public SpecialFieldCollection Clone()
	    {
	        var clone = new SpecialFieldCollection();
	        // Each element is copied through SpecialFieldInfo.Clone, so filters are copied too;
	        // the collection copy is therefore deeper than the summary says.
	        this.ForEach(info => clone.Add(info.Clone()));
	        return clone;
	    }
        /// <summary>
        /// Initializes the collection with the data from a given XML element.
        /// </summary>
        /// <param name="element">The XML element which contains the data to load into the collection.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="element"/> argument is <c>null</c>.</exception>
        public void LoadXml(XElement element)
		{
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
			
			// Loading replaces existing content; after loading, items are grouped as plain fields,
			// then link sums, then flow fields, whatever their order in the XML.
			this.Clear();
            element.Elements(XName.Get(XmlSpecialFieldElement, SR.XmlNamespaceName))
                .ForEach(x => this.Add(SpecialFieldInfo.LoadXml(x, SpecialFieldType.Field)));
            element.Elements(XName.Get(XmlLinkSumFieldElement, SR.XmlNamespaceName))
                .ForEach(x => this.Add(SpecialFieldInfo.LoadXml(x, SpecialFieldType.Sum)));
            element.Elements(XName.Get(XmlFlowFieldElement, SR.XmlNamespaceName))
                .ForEach(x => this.Add(SpecialFieldInfo.LoadXml(x, SpecialFieldType.FlowField)));
		}

		/// <summary>
		/// Returns an XML element representing the special field collection.
		/// </summary>
		/// <param name="name">The name of the element as a string.</param>
		/// <param name="namespaceName">The XML namespace as a string</param>
		/// <returns>An XML element representing the special field collection.</returns>
		/// <exception cref="ArgumentNullException">
		/// Thrown if the <paramref name="name"/> argument is <c>null</c> or empty.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// Thrown if the <paramref name="namespaceName"/> argument is <c>null</c> or empty.
		/// </exception>
		public XElement ToElement(string name, string namespaceName)
		{
		    if (String.IsNullOrEmpty(name))
		    {
		        throw new ArgumentNullException("name");
		    }
		    // Name is checked before namespace, so an empty name reports "name" even when both are
		    // empty.
		    if (!String.IsNullOrEmpty(namespaceName))
		        return new XElement(XName.Get(name, namespaceName),
		                             List.Select(field => FieldToElement(field)));
		    throw new ArgumentNullException("namespaceName");
		}

        private XElement FieldToElement(SpecialFieldInfo field)
        {
            // The element name written here must match the names LoadXml reads, or the type is
            // lost on a round trip.
            if (field.Type == SpecialFieldType.Sum)
                return field.ToElement(XmlLinkSumFieldElement, SR.XmlNamespaceName);
            return (field.Type == SpecialFieldType.FlowField ? field.ToElement(XmlFlowFieldElement, SR.XmlNamespaceName) : field.ToElement(XmlSpecialFieldElement, SR.XmlNamespaceName));
        }
		#endregion
	}
}
