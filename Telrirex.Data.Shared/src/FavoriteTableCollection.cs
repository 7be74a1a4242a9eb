/*
 * Keeps an ordered list of favorite tables, each with a favorite flag and field ids, and saves and
 * restores it as namespaced XML. Load checks the document against a schema stored in the
 * resources, then builds the tables and adds them one at a time. Write turns the current list back
 * into the same element layout. Add, Insert, the index setter, Remove, RemoveAt and Clear keep
 * each table's Changed subscription in step with membership, and each raises its own event
 * followed by Changed. Table ids are unique within the collection, and a table whose id is already
 * present is ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using Telrirex.Data.Shared.Resources;
using GartaDex;

namespace Telrirex.Data.Shared
{
	[DataContract]
	internal class FavoriteTableCollection : IList<FavoriteTable>, IExtensibleDataObject
	{
		private const string XmlStartElement = "favoriteTables";
		private const string XmlTableStartElement = "favoriteTable";
		private const string XmlIdAttribute = "id";
		private const string XmlIsFavoriteAttribute = "isFavorite";
		private const string XmlFieldsStartElement = "favoriteFields";
		private const string XmlFieldStartElement = "favoriteField";

		private const string XmlNamespaceAttribute = "xmlns";
		private const string XmlVersion = "1.0";
		private const string XmlEncoding = "utf-8";
		private const string XmlStandAlone = "no";
		private const string XmlNamespace = "http://www.belrotia.com/jet.common";

		private const string SchemaResourceName = "FavoriteTableCollectionSchema";

		/// <summary>
		/// Serialized list. It can come back null after deserialization, which is why all access
		/// goes through Tables.
		/// </summary>
		[DataMember]
		private List<FavoriteTable> myTables;

		public FavoriteTable this[int index]
		{
			get
			{
				return Tables[index];
			}
			set
			{
				if (value == null)
				{
					return;
				}
				// The swap is skipped, with no event, when any table with the same id is already
				// present, including the one at this index, so ids stay unique.
				if (!Contains(value))
				{
					FavoriteTable oldValue = Tables[index];
					Tables[index] = value;
					// The outgoing table stops forwarding field changes and the incoming one
					// starts before listeners hear of the swap.
					oldValue.Changed -= TableChanged;
					value.Changed += TableChanged;
					OnTableReplaced(new TableReplacedEventArgs(oldValue.Id, value.Id));
				}
			}
		}
		public FavoriteTable this[string id]
		{
			get
			{
				// IndexOf returns -1 for a null or empty id as well as for an unknown one, so all
				// of these throw here.
				int index = IndexOf(id);
				if (index < 0)
				{
					throw new ArgumentException("The specified table id was not found in the collection.");
				}
				return this[index];
			}
		}

		public int Count
		{
			get { return Tables.Count; }
		}
		public bool IsReadOnly
		{
			get { return false; }
		}
		/// <summary>
		/// Creates the list on first use, so a collection deserialized without a stored list still
		/// works.
		/// </summary>
		private List<FavoriteTable> Tables
		{
			get
			{
				if (myTables == null)
				{
					myTables = new List<FavoriteTable>();
				}
				return myTables;
			}
		}
		/// <summary>
		/// Set while Write builds its document; a Write call that arrives in the meantime returns
		/// without writing anything.
		/// </summary>
		private bool IsWriting { get; set; }
		private object WriteLock { get; set; }
		/// <summary>
		/// Data contract deserialization does not run constructors, so the lock object is recreated
		/// here; without it Write would lock on null and throw.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			WriteLock = new object();
		}
		public ExtensionDataObject ExtensionData { get; set; }

		public FavoriteTableCollection()
			: this((IEnumerable<string>)null)
		{
		}
		/// <summary>
		/// Null or empty ids are skipped and repeated ids are added once, because Add filters both.
		/// </summary>
		public FavoriteTableCollection(IEnumerable<string> tables)
		{
			WriteLock = new object();
			if (tables != null)
			{
				foreach (string id in tables)
				{
					Add(id);
				}
			}
		}
		public FavoriteTableCollection(IEnumerable<FavoriteTable> tables)
		{
			WriteLock = new object();
			if (tables != null)
			{
				foreach (FavoriteTable table in tables)
				{
					Add(table);
				}
			}
		}

		public event EventHandler<FavoriteTableChangedEventArgs> FieldsChanged;
		public event EventHandler<TablesChangedEventArgs> TableAdded;
		public event EventHandler<TablesChangedEventArgs> TableRemoved;
		public event EventHandler<TableReplacedEventArgs> TableReplaced;
		public event EventHandler<TablesChangedEventArgs> Changed;
		public event EventHandler<TablesChangedEventArgs> Cleared;

		/// <summary>
		/// Forwards field changes from any member table subscribed in Add, Insert or the index
		/// setter.
		/// </summary>
		private void TableChanged(object sender, FavoriteTableChangedEventArgs e)
		{
			OnFieldsChanged(e);
		}

		/// <summary>
		/// For each favoriteTable element anywhere in the document, a missing isFavorite attribute
		/// counts as true, and favoriteField elements below it become field ids. For example, table
		/// T1 with fields F1 and F2 yields T1, favorite, [F1, F2]. Convert.ToBoolean throws
		/// FormatException for text other than true or false. A later element whose id is already
		/// loaded is dropped by Add.
		/// </summary>
		public static FavoriteTableCollection Load(XmlReader reader)
		{
			FavoriteTableCollection collection = new FavoriteTableCollection();
			XDocument document = XDocument.Load(reader);

			ValidateXmlFile(document);

			XName tableName = XName.Get(XmlTableStartElement, XmlNamespace);
			foreach (XElement tableElement in document.Descendants(tableName))
			{
				FavoriteTable table = new FavoriteTable(tableElement.Attribute(XmlIdAttribute).Value);
				XAttribute isFavoriteAttribute = tableElement.Attribute(XmlIsFavoriteAttribute);
				table.IsFavorite = isFavoriteAttribute == null || Convert.ToBoolean(isFavoriteAttribute.Value);
				XName fieldName = XName.Get(XmlFieldStartElement, XmlNamespace);
				foreach (XElement fieldElement in tableElement.Descendants(fieldName))
				{
					string fieldValue = fieldElement.Attribute(XmlIdAttribute).Value;
					table.Fields.Add(fieldValue);
				}

				collection.Add(table);
			}

			return collection;
		}
		/// <summary>
		/// Throws ArgumentException when the resource is missing or is not a byte array.
		/// </summary>
		private static Stream GetSchemaStream()
		{
			byte[] schemaData = SharedDataResources.ResourceManager.GetObject(SchemaResourceName) as byte[];
			if (schemaData == null)
				throw new ArgumentException(string.Format("Schema '{0}' could not be loaded.", SchemaResourceName));

			return new MemoryStream(schemaData);
		}
		/// <summary>
		/// Any validation callback, warning or error alike, throws, so the first problem stops the
		/// load. Afterwards the root must be favoriteTables in the expected namespace and must
		/// declare that namespace as its default xmlns attribute, so a prefixed declaration fails.
		/// </summary>
		private static void ValidateXmlFile(XDocument document)
		{
			XmlReader schemaReader = XmlReader.Create(GetSchemaStream());
			try
			{
				XmlSchemaSet schema = new XmlSchemaSet();
				schema.Add(XmlNamespace, schemaReader);

				document.Validate(schema, (sender, args) => { throw new FavoriteTableXmlSchemaValidationException("Loading favorites failed due to invalid XML schema."); });
			}
			finally
			{
				 schemaReader.Close();
			}

			XElement root = document.Element(XName.Get(XmlStartElement, XmlNamespace));
			if (root == null || root.Attribute(XmlNamespaceAttribute) == null || root.Attribute(XmlNamespaceAttribute).Value != XmlNamespace)
			{
				throw new FavoriteTableXmlSchemaValidationException("Loading favorites failed due to invalid XML schema.");
			}
		}

		public void Add(string table)
		{
			if (string.IsNullOrEmpty(table))
			{
				return;
			}
			Add(new FavoriteTable(table));
		}
		/// <summary>
		/// Duplicates are found by id, not by reference.
		/// </summary>
		public void Add(FavoriteTable table)
		{
			if (table == null)
			{
				return;
			}
			if (!Contains(table))
			{
				table.Changed += TableChanged;
				Tables.Add(table);
				OnTableAdded(new TablesChangedEventArgs(table.Id, CollectionChangedActions.Add));
			}
		}
		/// <summary>
		/// Builds a throwaway table to search with, so the match depends on FavoriteTable's Equals
		/// rather than on the id comparison that Contains uses.
		/// </summary>
		public int IndexOf(string table)
		{
			return string.IsNullOrEmpty(table) ? -1 : IndexOf(new FavoriteTable(table));
		}
		public int IndexOf(FavoriteTable table)
		{
			return Tables.IndexOf(table);
		}
		public void Insert(int index, string table)
		{
			if (string.IsNullOrEmpty(table))
			{
				return;
			}
			Insert(index, new FavoriteTable(table));
		}
		public void Insert(int index, FavoriteTable table)
		{
			if (table == null)
			{
				return;
			}
			if (!Contains(table))
			{
				table.Changed += TableChanged;
				Tables.Insert(index, table);
				OnTableAdded(new TablesChangedEventArgs(table.Id, CollectionChangedActions.Add));
			}
		}
		public bool Remove(string table)
		{
			return !string.IsNullOrEmpty(table) && Remove(new FavoriteTable(table));
		}
		/// <summary>
		/// Raises TableRemoved and Changed only when List.Remove found a match through
		/// FavoriteTable's Equals; otherwise it returns false without any event.
		/// </summary>
		public bool Remove(FavoriteTable table)
		{
			if (Tables.Remove(table))
			{
				table.Changed -= TableChanged;
				OnTableRemoved(new TablesChangedEventArgs(table.Id, CollectionChangedActions.Remove));
				return true;
			}
			return false;
		}
		/// <summary>
		/// The table is read first so its id is still available for the event; an index out of
		/// range throws from the list before anything changes.
		/// </summary>
		public void RemoveAt(int index)
		{
			FavoriteTable removedTable = this[index];
			removedTable.Changed -= TableChanged;
			Tables.RemoveAt(index);
			OnTableRemoved(new TablesChangedEventArgs(removedTable.Id, CollectionChangedActions.Remove));
		}
		/// <summary>
		/// Every table is unsubscribed before the list is emptied, and then a single Cleared event
		/// with a null id follows.
		/// </summary>
		public void Clear()
		{
			foreach (FavoriteTable table in Tables)
			{
				table.Changed -= TableChanged;
			}
			Tables.Clear();
			OnCleared(new TablesChangedEventArgs(null, CollectionChangedActions.Clear));
		}
		public bool Contains(string table)
		{
			return Contains(new FavoriteTable(table));
		}
		/// <summary>
		/// Compares ids with case-sensitive string Equals; a null argument finds nothing.
		/// </summary>
		public bool Contains(FavoriteTable table)
		{
			return Tables.Exists(existingTable => existingTable.Id.Equals(table?.Id));
		}
		public void CopyTo(FavoriteTable[] array, int arrayIndex)
		{
			Tables.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Builds the whole document in memory and writes it with indented formatting. The explicit
		/// xmlns attribute on the root is what ValidateXmlFile looks for, so the output can be
		/// loaded back.
		/// </summary>
		public void Write(XmlTextWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			
			if (IsWriting)
			{
				return;
			}
			lock (WriteLock)
			{
				IsWriting = true;
				try
				{
					XDeclaration declaration = new XDeclaration(XmlVersion, XmlEncoding, XmlStandAlone);
					XElement startElement = new XElement(XName.Get(XmlStartElement, XmlNamespace));
					XAttribute namespaceAttribute = new XAttribute(XmlNamespaceAttribute, XmlNamespace);
					startElement.Add(namespaceAttribute);

					writer.Formatting = Formatting.Indented;

					WriteTables(startElement);

					XDocument document = new XDocument(declaration, startElement);
					document.WriteTo(writer);
				}
				finally
				{
					IsWriting = false;
				}
			}
		}

		/// <summary>
		/// Each of these methods raises its specific event first and then Changed with the same
		/// arguments.
		/// </summary>
		protected virtual void OnTableAdded(TablesChangedEventArgs e)
		{
			TableAdded?.Invoke(this, e);
			OnChanged(e);
		}
		protected virtual void OnTableRemoved(TablesChangedEventArgs e)
		{
			TableRemoved?.Invoke(this, e);
			OnChanged(e);
		}
		protected virtual void OnTableReplaced(TableReplacedEventArgs e)
		{
			TableReplaced?.Invoke(this, e);
			OnChanged(e);
		}
		protected virtual void OnCleared(TablesChangedEventArgs e)
		{
			Cleared?.Invoke(this, e);
			OnChanged(e);
		}
		protected virtual void OnFieldsChanged(FavoriteTableChangedEventArgs e)
		{
			FieldsChanged?.Invoke(this, e);
			// Field edits reach Changed as an Undefined action that names the table.
			OnChanged(new TablesChangedEventArgs(e.TableId, CollectionChangedActions.Undefined));
		}
		protected virtual void OnChanged(TablesChangedEventArgs e)
		{
			Changed?.Invoke(this, e);
		}

		/// <summary>
		/// Every table gets id and isFavorite attributes and a favoriteFields element, which stays
		/// empty when the table has no fields; Load reads fields through Descendants, so this
		/// wrapper is skipped over.
		/// </summary>
		private void WriteTables(XElement startElement)
		{
			foreach (FavoriteTable table in Tables)
			{
				XElement tableElement = new XElement(XName.Get(XmlTableStartElement, XmlNamespace));
				XAttribute idAttribute = new XAttribute(XmlIdAttribute, table.Id);
				tableElement.Add(idAttribute);
				XAttribute isFavoriteAttribute = new XAttribute(XmlIsFavoriteAttribute, table.IsFavorite);
				tableElement.Add(isFavoriteAttribute);
				XElement fieldsElement = new XElement(XName.Get(XmlFieldsStartElement, XmlNamespace));
				WriteFields(table, fieldsElement);
				tableElement.Add(fieldsElement);
				startElement.Add(tableElement);
			}
		}
		private void WriteFields(FavoriteTable table, XElement favoriteFieldsElement)
		{
			foreach (string id in table.Fields)
			{
				XElement fieldElement = new XElement(XName.Get(XmlFieldStartElement, XmlNamespace));
				XAttribute idAttribute = new XAttribute(XmlIdAttribute, id);
				fieldElement.Add(idAttribute);
				favoriteFieldsElement.Add(fieldElement);
			}
		}

		public IEnumerator<FavoriteTable> GetEnumerator()
		{
			return Tables.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Ignores order: the collections are equal when they hold the same number of tables and
		/// every table of the other has a matching id here.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			FavoriteTableCollection other = (FavoriteTableCollection)obj;
			return Count == other.Count && other.Tables.TrueForAll(Contains);
		}
		/// <summary>
		/// XOR ignores order, so the same tables in a different order give the same hash.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = 0;
			foreach (FavoriteTable favoriteTable in Tables)
			{
				hashCode ^= favoriteTable.GetHashCode();
			}
			return hashCode;
		}
	}
}
