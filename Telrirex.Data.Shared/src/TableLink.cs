using System;
using GartaDex;
using System.Runtime.Serialization;
using System.Xml;

namespace Telrirex.Data.Shared
{
	/// <summary>
	/// Describes the link between two tables and provides properties for navigating multiple levels of links.
	/// </summary>
	[DataContract, Serializable]
	internal class TableLink
    {
		#region Constants

		public const string XmlStartElement = "tableLink";
        private const string XmlTableIdElement = "tableId";
        private const string XmlForeignTableIdElement = "foreignTableId";

		#endregion

		#region Properties

        /// <summary>
        /// Returns the ID of the base table, as a string.
        /// </summary>
        /// <value>The ID of the base table.</value>
        [DataMember]
        public string TableId { get; private set; }

        /// <summary>
        /// Gets or sets the ID of the table to join to the base table, as a string.
        /// </summary>
        /// <value>The ID of the table to join to the base table.</value>
        [DataMember]
        public string ForeignTableId { get; set; }

        /// <summary>
        /// Retrieves a collection of FieldLink objects over which to join the tables.
        /// </summary>
        /// <value>The collection of field link names.</value>
        public FieldLinkCollection FieldLinks
        {
            get { return this.myFieldLinks ?? (this.myFieldLinks = new FieldLinkCollection()); }
        }
		/// <summary>
		/// Gets or sets the link that connects the link's foreign table with another table.
		/// </summary>
		[DataMember]
		public TableLink Link { get; set; }

		#endregion
		
		#region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TableLink"/> class.
        /// </summary>
        public TableLink()
        {
			// Empty strings, not null, keep Equals and GetHashCode from throwing on a default
			// link.
			this.TableId = string.Empty;
			this.ForeignTableId = string.Empty;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="TableLink"/> class.
        /// </summary>
        /// <param name="tableId">The ID of the base table to join, as a string.</param>
        /// <param name="foreignTableId">The ID of the table to join to the base table, as a string.</param>
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="tableId"/> or <paramref name="foreignTableId"/> are <c>null</c>.
		/// </exception>
        public TableLink(string tableId, string foreignTableId)
        {
			// Arguments are stored as given with no null check, although Equals and GetHashCode
			// later call methods on them.
			this.TableId = tableId;
			this.ForeignTableId = foreignTableId;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="TableLink"/> class.
        /// </summary>
        /// <param name="tableId">The ID of the base table to join, as a string.</param>
        /// <param name="foreignTableId">The ID of the table to join to the base table, as a string.</param>
        /// <param name="fieldId">The ID of the base table's field, as a string, over which to relate the tables.</param>
        /// <param name="foreignFieldId">The ID of the table's field, as a string, to relate to the base table.</param>
        public TableLink(string tableId, string foreignTableId, string fieldId, string foreignFieldId)
            : this(tableId, foreignTableId)
        {
            this.FieldLinks.Add(new FieldLink(fieldId, foreignFieldId));
        }
		#endregion
		
		#region Methods

		/// <summary>
		/// Reverses the direction of a link.
		/// </summary>
		/// <returns>The reversed link.</returns>
		public TableLink Reverse()
		{
			// Field pairs are swapped so each link reads from the new base table, e.g. A.x→B.y
			// becomes B.y→A.x.
			TableLink reverse = new TableLink(ForeignTableId, TableId);
			foreach (FieldLink field in FieldLinks)
			{
				reverse.FieldLinks.Add(new FieldLink(field.ForeignFieldId, field.FieldId));
			}
			if (Link != null)
			{
				// For a chain A→B→C the reversed tail C→B is built first and the reversed head B→A
				// is appended to its end, giving C→B→A.
				var childReverse = Link.Reverse();
				this.GetLastChildLink(childReverse).Link = reverse;
				return childReverse;
			}
			return reverse;
		}

	    /// <summary>
		/// Gets the last link's child, recursively.
		/// </summary>
		/// <returns>Returns the last link's child.</returns>
		public TableLink GetLastLink()
		{
			var link = this;
			while (link.Link != null)
				link = link.Link;
			return link;
		}

	    /// <summary>
		/// Creates a new <see cref="TableLink"/> object that is a deep copy of the current instance.
		/// </summary>
		/// <returns>A link as an object that is a deep copy of the current instance.</returns>
		public TableLink Clone()
		{
			var clone = new TableLink(TableId, ForeignTableId);
			foreach (FieldLink field in FieldLinks)
			{
				clone.FieldLinks.Add(new FieldLink(field.FieldId, field.ForeignFieldId));
			}
			if (Link != null)
			{
				clone.Link = Link.Clone();
			}
			return clone;
		}

	    /// <summary>
		/// Creates a copy of the link without its child links.
		/// </summary>
		/// <returns>Returns a copy of the link whose <see cref="Link"/> property is removed.</returns>
		public TableLink Truncate()
		{
			TableLink clone = this.Clone();
			clone.Link = null;
			return clone;
		}
		
		/// <summary>
		/// Gets a link between tables if one exists.
		/// </summary>
		/// <param name="link">The link to a table to look for in the link hierarchy.</param>
		/// <returns>The found link or <c>null</c> if no link was found.</returns>
		public TableLink GetLinkBetween(TableLink link)
		{
			if (link != null)
			{
				TableLink childLink;
				// First looks for the target as a descendant of this chain, returning the path up
				// to it.
				childLink = GetLinkFrom(this, link);
				if (childLink != null)
					return childLink;
				// Then looks the other way and reverses, so the path still starts from this link's
				// base table.
				childLink = GetLinkFrom(link, this);
				if (childLink != null)
					return childLink.Reverse();
                // If both chains end at the same table, they are joined there: this chain followed
                // by the other reversed. The table comparison is case-insensitive.
                if (GetLastLink().ForeignTableId.IsEquivalentTo(link.GetLastLink().ForeignTableId))
                {
                    childLink = this.Clone();
                    var end = childLink.GetLastLink();
					end.Link = link.Clone().Reverse();
					return childLink;
				}
			}
			return null;
		}

		/// <summary>
		/// Initializes the collection with the data from a given XML element.
		/// </summary>
		/// <param name="element">The XML element which contains the data to load into the collection.</param>
		public void LoadXml(XmlElement element)
		{
			// The element name is compared literally and the namespace is ignored; anything else
			// is skipped without error.
			if ((element != null) && (element.Name == "tableLink"))
			{
				foreach (XmlNode node in element.ChildNodes)
				{
					switch (node.Name)
					{
						case "tableId":
							TableId = node.InnerText;
							break;
						case "foreignTableId":
							ForeignTableId = node.InnerText;
							break;
						case "tableLink":
							Link = new TableLink();
							Link.LoadXml((XmlElement)node);
							break;
						default:
                            // Any child that is not a known element is passed to the field-link
                            // loader, so unexpected elements reach it too.
                            FieldLinks.LoadXml((XmlElement)node);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Writes the link's data into its associated XML writer.
		/// </summary>
		/// <param name="writer">The XML writer to which to write the data.</param>
		public void WriteXml(XmlWriter writer)
		{
			// The element names written here must match the literal names LoadXml switches on.
			writer.WriteStartElement(XmlStartElement);
			writer.WriteElementString(XmlTableIdElement, TableId);
            writer.WriteElementString(XmlForeignTableIdElement, ForeignTableId);
			this.FieldLinks.WriteXml(writer);
			if (Link != null)
				Link.WriteXml(writer);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Gets the last child in the link child hierarchy.
		/// </summary>
		/// <param name="link">The link to search.</param>
		/// <returns>Returns the last child of the link.</returns>
		private TableLink GetLastChildLink(TableLink link)
		{
			var child = link;
			while (child.Link != null)
				child = child.Link;
			return child;
		}

        /// <summary>
        /// Returns a new <see cref="TableLink "/> from the path.
        /// </summary>
        /// <param name="link1">Link 1</param>
        /// <param name="link2">Link 2</param>
        /// <returns>Returns a <see cref="TableLink"/> object from the path.</returns>
        private TableLink GetLinkFrom(TableLink link1, TableLink link2)
        {
            // Gets the truncated clone of link 1.
            var path = link1.Truncate();
            // Point the given link.
            var link = link1.Link;
            // Walk the child links of link 1 until link 2 is found.
            while (link != null)
            {
                
                // Uses full structural equality, so link2's whole child chain must match, not only
                // its head.
                if (link.Equals(link2))
                {
                    // return the truncated clone.
                    return path;
				}
				// Each step appends a single-level copy, so the path never shares nodes with the
				// source chain.
				path.GetLastLink().Link = link.Truncate();

				link = link.Link;
			}

			return null;
		}

		#endregion

        #region Object Members

#pragma warning disable 472
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>Returns a value indicating if the specified object is equal to the current object.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            var other = (TableLink)obj;

			// Table IDs compare case-insensitively, matching the upper-cased hash below.
			if (!TableId.IsEquivalentTo(other.TableId))
                return false;

            if (!this.ForeignTableId.IsEquivalentTo(other.ForeignTableId))
                return false;

            if (!this.FieldLinks.Equals(other.FieldLinks))
                return false;

			// XOR is true when exactly one side has a child link.
			if (this.Link == null ^ other.Link == null)
				return false;
			if (this.Link != null && !this.Link.Equals(other.Link))
				return false;

            return true;
        }
#pragma warning restore 472

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>Returns a hash code for the current object.</returns>
        public override int GetHashCode()
        {
            int hashCode = 0;

			// Upper-casing keeps the hash consistent with case-insensitive equality, e.g. "Cust"
			// and "CUST" hash the same.
			hashCode ^= this.TableId.ToUpper().GetHashCode();
			hashCode ^= this.ForeignTableId.ToUpper().GetHashCode();
            hashCode ^= this.FieldLinks.GetHashCode();
			hashCode ^= this.Link == null ? 0 : this.Link.GetHashCode();

            return hashCode;
        }

#endregion

        #region TableLink Members

		/// <summary>
		/// Serialized directly so field links round-trip; the property creates it lazily when it is
		/// null after deserialization.
		/// </summary>
		[DataMember] 
		private FieldLinkCollection myFieldLinks;
		#endregion
    }
}
