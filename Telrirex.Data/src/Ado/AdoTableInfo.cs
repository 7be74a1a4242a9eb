/*
 * Describes one database table or view by catalog, schema, name, alias and postfix. Its index list
 * is loaded on first use by raising IndexesRequested once under a lock. Equality and hashing cover
 * catalog, schema and postfix on top of the base comparison but leave the alias out, and ordering
 * goes by catalog, then schema, then the base order. Field lookup follows the table's
 * CaseSensitive flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Data.Ado
{
	/// <summary>
	/// Index data is serialized through the field, so a deserialized table does not raise
	/// IndexesRequested again.
	/// </summary>
	[DataContract]
	internal class AdoTableInfo : TableInfo, IComparable<AdoTableInfo>
	{
		#region Fields
		
		private string myPostfix;

		[DataMember]
		private Index[] myIndexes;

		#endregion

		#region Constructors

		/// <summary>
		/// The shorter constructors use the name as the caption, leave catalog and schema null, and
		/// make the table case-insensitive and not a view.
		/// </summary>
		public AdoTableInfo(string name)
			: this(name, name, null, null)
		{
		}

		public AdoTableInfo(string name, string catalog, string schema)
			: this(name, name, catalog, schema)
		{
		}

		public AdoTableInfo(string name, string caption, string catalog, string schema)
			: this(name, caption, catalog, schema, false)
		{
		}

		public AdoTableInfo(string name, string caption, string catalog, string schema, bool caseSensitive)
			: this(name, caption, catalog, schema, caseSensitive, false, null)
		{
		}

		public AdoTableInfo(string name, string caption, string catalog, string schema, bool caseSensitive, bool isView, uint? recordCount = null)
			: base(name, caption, recordCount, isView)
		{
			Catalog = catalog;
			Schema = schema;
			CaseSensitive = caseSensitive;
		}

		#endregion

		#region Events

		public event EventHandler<ItemsRequestedEventArgs<List<Index>>> IndexesRequested;

		#endregion

		#region Properties

		[DataMember]
		public string Catalog { get; private set; }

		[DataMember]
		public string Schema { get; private set; }

		[DataMember]
		public string Alias { get; set; }

		[DataMember]
		public string Postfix
		{
			// A null postfix reads back as empty, and the empty value is then stored. As a result
			// Equals treats null and empty as the same, and GetHashCode can call
			// Postfix.GetHashCode without a null check.
			get => myPostfix ?? (myPostfix = string.Empty);
			set => myPostfix = value;
		}

		[DataMember]
		public bool CaseSensitive { get; private set; }

		public IEnumerable<Index> Indexes
		{
			get
			{
				if (myIndexes != null)
				{
					return myIndexes;
				}

				lock (IndexesLock)
				{
					if (myIndexes != null)
					{
						return myIndexes;
					}

					var args = new ItemsRequestedEventArgs<List<Index>>();
					OnIndexesRequested(args);
					// A handler must supply a list; the array copy keeps callers from changing the
					// cached indexes.
					myIndexes = args.Items.ToArray();
				}

				return myIndexes;
			}
		}

		/// <summary>
		/// The lock is not a data member, and DataContractSerializer builds objects without running
		/// constructors or initializers. OnDeserializing must therefore supply a new lock, or
		/// Indexes would lock on null and throw.
		/// </summary>
		private object IndexesLock { get; set; } = new object();

		[OnDeserializing]
		private void OnDeserializing(StreamingContext context)
		{
			IndexesLock = new object();
		}

		#endregion

		#region Methods

		/// <summary>
		/// A null or empty schema argument keeps the table's own schema. The cached indexes and the
		/// IndexesRequested handlers are not carried over to the copy.
		/// </summary>
		public AdoTableInfo Clone(string schema = null)
		{
			var table = new AdoTableInfo(Name)
			{
				Caption = Caption,
				Catalog = Catalog,
				Schema = string.IsNullOrEmpty(schema) ? Schema : schema,
				Alias = Alias,
				CaseSensitive = CaseSensitive,
				IsView = IsView,
				Postfix = Postfix,
				RecordCount = RecordCount,
				Fields = Fields
			};

			return table;
		}

		#endregion

		#region Overrides

		public override bool Equals(SchemaObjectInfo other)
		{
			if (other == null || GetType() != other.GetType())
			{
				return false;
			}

			var table = (AdoTableInfo)other;

			// The alias is not part of equality, so aliased copies of a table compare equal.
			return Equals(table, CaseSensitive)
				&& Catalog == table.Catalog
				&& Schema == table.Schema
				&& Postfix == table.Postfix;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as SchemaObjectInfo);
		}

		/// <summary>
		/// Alias is left out here as it is in Equals, so an aliased copy gets the same hash.
		/// Catalog and schema hash by their text, matching the == comparison used in Equals.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = base.GetHashCode()
							^ (Catalog?.GetHashCode() ?? 0)
							^ (Schema?.GetHashCode() ?? 0)
							^ Postfix.GetHashCode();

				return hashCode;
			}
		}

		/// <summary>
		/// Matches the table dictionary built by the schema: with CaseSensitive off, field names
		/// are looked up ignoring case under the current culture.
		/// </summary>
		protected override FieldDictionary CreateFieldDictionary(IEnumerable<FieldInfo> fields)
		{
			if (!CaseSensitive)
			{
				return new FieldDictionary(fields, StringComparer.CurrentCultureIgnoreCase);
			}

			return new FieldDictionary(fields, StringComparer.CurrentCulture);
		}

		#endregion

		/// <summary>
		/// The order is catalog, then schema, then the base comparison; a null catalog or schema
		/// sorts before any value.
		/// </summary>
		public int CompareTo(AdoTableInfo other)
		{
			int result = CompareCatalog(other.Catalog);
			if (result == 0)
			{
				result = CompareSchema(other.Schema);
			}

			if(result == 0)
			{
				result = base.CompareTo(other);
			}

			return result;
		}

		/// <summary>
		/// After the null checks, string.CompareTo orders the names by the current culture, so dbo
		/// sorts before sales.
		/// </summary>
		private int CompareCatalog(string catalog)
		{
			if (Catalog == null && catalog == null)
			{
				return 0;
			}

			if (Catalog == null && catalog != null)
			{
				return -1;
			}

			if (Catalog != null && catalog == null)
			{
				return 1;
			}

			return Catalog.CompareTo(catalog);
		}

		private int CompareSchema(string schema)
		{
			if (Schema == null && schema == null)
			{
				return 0;
			}

			if (Schema == null && schema != null)
			{
				return -1;
			}

			if (Schema != null && schema == null)
			{
				return 1;
			}

			return Schema.CompareTo(schema);
		}

		private void OnIndexesRequested(ItemsRequestedEventArgs<List<Index>> e)
		{
			IndexesRequested?.Invoke(this, e);
		}
	}
}
