/*
 * Keeps a map from table number to drilldown form number. The map can be filled from a
 * version-specific embedded default, from an XML stream validated against an embedded schema, from
 * an XElement tree, or from a text object file parsed with regular expressions. Every load writes
 * through the indexer, which adds or overwrites by table number, so several loads merge into one
 * map. Write emits the map in the same element layout that Load(Stream) reads. The two exception
 * types report schema or XML failures and object files in which no table definition is found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using GartaDex;
using Telrirex.Data.Shared.Nav.Resources;

using Regex = GartaDex.Regex;

namespace Telrirex.Data.Shared.Nav
{
	[DataContract]
	internal class NavDrilldownForms : IExtensibleDataObject
	{
		#region Constants

		private const string XmlDrilldownFormsElement = "drilldownForms";
		private const string XmlDrilldownFormElement = "drilldownForm";
		private const string XmlTableElement = "table";
		private const string XmlFormElement = "form";
		private const string XmlNamespace = "http://www.vendor.example/DrilldownForms";

		private const string SchemaName = "DrilldownFormsSchema";
		private const string Nav40DrilldownForms = "Nav40DrilldownForms";
		private const string Nav50DrilldownForms = "Nav50DrilldownForms";
		private const string Nav60DrilldownForms = "Nav60DrilldownForms";

		#endregion

		#region Properties

		/// <summary>
		/// The getter throws ArgumentOutOfRangeException, with "table" as the parameter name, for
		/// an unknown table, so check Contains first. The setter adds a new entry or replaces an
		/// existing one.
		/// </summary>
		public int this[int table]
		{
			get
			{
				int value;
				if (!DrilldownForms.TryGetValue(table, out value))
				{
					throw new ArgumentOutOfRangeException( XmlTableElement );
				}
				return value;
			}
			set { DrilldownForms[table] = value; }
		}

		public int Count { get { return DrilldownForms.Count; } }

		#endregion

		#region Data members

		/// <summary>
		/// The map is what the data contract serializes; ExtensionData keeps unknown members across
		/// a round trip.
		/// </summary>
		[DataMember]
		private Dictionary<int, int> DrilldownForms { get; set; }
		
		#endregion

		#region ExtensibleDataObject Members

		public ExtensionDataObject ExtensionData { get; set; }

		#endregion

		#region Constructors

		public NavDrilldownForms()
		{
			DrilldownForms = new Dictionary<int,int>();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The embedded resource bytes are parsed by Load(Stream), so the defaults are
		/// schema-validated like any other file; if the lookup returns no byte array, the
		/// MemoryStream constructor throws.
		/// </summary>
		public static NavDrilldownForms LoadDefault( int version )
		{
			var drilldowns = new NavDrilldownForms();
			string resourceName = GetDefaultResourceName( version );
			byte[] resource = NavResources.ResourceManager.GetObject( resourceName ) as byte[];
			drilldowns.Load( new MemoryStream( resource ) );
			return drilldowns;
		}

		private static string GetDefaultResourceName( int version )
		{
			// Versions below 5 get the 4.0 map, exactly 5 gets the 5.0 map, and anything above,
			// e.g. 7, gets the 6.0 map.
			if (version < 5)
			{
				return Nav40DrilldownForms;
			}
			else if (version == 5)
			{
				return Nav50DrilldownForms;
			}
			else
			{
				return Nav60DrilldownForms;
			}
		}

		/// <summary>
		/// Determine if the form identifier is present in the drilldown map.
		/// </summary>
		/// <param name="table">The table number.</param>
		/// <returns>True if the map contains the id, false otherwise.</returns>
		public bool Contains(int table)
		{
			return DrilldownForms.ContainsKey(table);
		}

		/// <summary>
		/// Reads the whole text and disposes the stream through the StreamReader. For each table
		/// definition it takes the PROPERTIES block before FIELDS and records DrillDownFormID,
		/// falling back to LookupFormID; "DrillDownFormID=Form21" stores 21. Tables with neither
		/// property leave the map unchanged.
		/// </summary>
		public void LoadObjectFile( Stream stream )
		{
			using (StreamReader reader = new StreamReader(stream))
			{
				string file = reader.ReadToEnd();
				// Singleline lets the lazy wildcards span line breaks between the OBJECT header,
				// OBJECT-PROPERTIES and PROPERTIES blocks.
				Regex tableRegex = new Regex(@"OBJECT Table (?<TableNumber>[\d]+)[^{]+\{[\s]*OBJECT-PROPERTIES[\s]*\{.*?\}[\s]*PROPERTIES[\s]*\{(?<Properties>.*?)\}[\s]*FIELDS",
					RegexOptions.Singleline);
				Regex drillRegex = new Regex(@"DrillDownFormID=Form(?<DrillForm>[\d]+)");
				Regex lookupRegex = new Regex(@"LookupFormID=Form(?<LookupForm>[\d]+)");

				// A file without a single table definition is rejected as a whole.
				if (!tableRegex.IsMatch(file))
				{
					throw new InvalidNavObjectFileException("The NAV object file is corrupt or invalid.");
				}

				var tableMatches = tableRegex.Matches(file);
				foreach (Match tableMatch in tableMatches)
				{
					int tableNumber;
					if (int.TryParse(tableMatch.Groups["TableNumber"].Value, out tableNumber))
					{
						string properties = tableMatch.Groups["Properties"].Value;

						Match drillMatch = drillRegex.Match( properties );
						Match lookupMatch = lookupRegex.Match( properties );

						int formNumber;
						if (drillMatch.Success && int.TryParse(drillMatch.Groups["DrillForm"].Value, out formNumber))
						{
							this[tableNumber] = formNumber;
						}
						else if (lookupMatch.Success && int.TryParse(lookupMatch.Groups["LookupForm"].Value, out formNumber))
						{
							this[tableNumber] = formNumber;
						}
					}
				}
			}
		}

		/// <summary>
		/// Schema errors are raised from ValidationEventHandler and XML syntax errors are wrapped
		/// below, so both reach the caller as NavDrilldownFormLoadException. Each child element
		/// contributes its table and form values as one entry.
		/// </summary>
		public void Load( Stream stream)
		{
			var reader = CreateXmlReader( stream );
			try
			{
				var drilldowns = new XmlDocument();
				try
				{
					drilldowns.Load( reader );
				}
				catch (XmlException ex)
				{
					throw new NavDrilldownFormLoadException( ex.Message, ex );
				}
				foreach (XmlElement drilldown in drilldowns.DocumentElement.ChildNodes)
				{
					int table = XmlUtility.GetIntElementValue( drilldown[XmlTableElement] );
					int form = XmlUtility.GetIntElementValue( drilldown[XmlFormElement] );
					this[table] = form;
				}
			}
			finally
			{
				// CloseInput is set on the reader, so closing it here also closes the caller's
				// stream.
				reader.Close();
			}
		}

		public void Load(XElement tablesXml )
		{
			if (tablesXml == null) return;

			// Elements are matched by local name only, so any namespace is accepted.
			var tables = tablesXml.Descendants().Where(t => t.Name.LocalName == XmlTableElement);

			foreach (var table in tables)
			{
				// A table without a number attribute converts a null string, which Convert.ToInt32
				// turns into 0.
				var tableNumber = Convert.ToInt32(table.Attribute("number")?.Value);

				XElement drilldownElement = table.Descendants().Where(el => el.Name.LocalName == XmlDrilldownFormElement).FirstOrDefault();
				XElement lookupElement = table.Descendants().Where(el => el.Name.LocalName == "lookupForm").FirstOrDefault();

				int formNumber;
				// The drilldown form wins; the lookup form is used only when the drilldown element
				// is missing or does not parse.
				if ((drilldownElement != null && TryParseFormId(drilldownElement.Value, out formNumber))
					|| (lookupElement != null && TryParseFormId(lookupElement.Value, out formNumber)))
				{
					this[tableNumber] = formNumber;
				}
			}
		}

		/// <summary>
		/// Writes one drilldownForm element per entry, in dictionary enumeration order, inside a
		/// root element carrying the namespace.
		/// </summary>
		public void Write(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			writer.WriteStartElement(XmlDrilldownFormsElement, XmlNamespace);
			foreach (var pair in DrilldownForms)
			{
				writer.WriteStartElement( XmlDrilldownFormElement );
				writer.WriteElementString( XmlTableElement, pair.Key.ToString() );
				writer.WriteElementString( XmlFormElement, pair.Value.ToString() );
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Equal when the exact types match and both maps hold the same keys with the same form
		/// numbers; the count check lets one direction of key lookups suffice.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			NavDrilldownForms other = (NavDrilldownForms)obj;
			if (DrilldownForms.Count != other.DrilldownForms.Count)
			{
				return false;
			}
			foreach (var pair in DrilldownForms)
			{
				if (!other.DrilldownForms.ContainsKey(pair.Key))
				{
					return false;
				}
				else if (other[pair.Key] != pair.Value)
				{
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode()
		{
			int hash = 0;
			foreach (var pair in DrilldownForms)
			{
				// XOR of the key/value pair hashes makes the result independent of enumeration
				// order.
				hash ^= pair.GetHashCode();
			}
			return hash;
		}

		#endregion

		#region Private Helper Functions

		private XmlReader CreateXmlReader( Stream stream )
		{
			// The reader validates against the embedded schema and owns the input stream.
			var settings = new XmlReaderSettings()
			{
				CloseInput = true
			};
			using (var schemastream = new MemoryStream(NavResources.ResourceManager.GetObject(SchemaName) as byte[]))
			using (var xmlreader = new XmlTextReader(schemastream))
			{
				settings.Schemas.Add(null, xmlreader);
			}
			settings.ValidationType = ValidationType.Schema;
			settings.ValidationEventHandler += ValidationEventHandler;
			return XmlReader.Create( stream, settings );
		}

		private void ValidationEventHandler( object sender, System.Xml.Schema.ValidationEventArgs e )
		{
			// Throws on the first validation event of any severity, which aborts the load.
			throw new NavDrilldownFormLoadException( e.Message, e.Exception );
		}

		private bool TryParseFormId(string formId, out int form)
		{
			form = 0;
			if (!string.IsNullOrEmpty(formId))
			{
				// Takes the first "Form" followed by digits anywhere in the text, so "Form21"
				// gives 21 and "Form 21" fails; form stays 0 on failure.
				Match match = Regex.Match(formId, "Form(?<Form>[\\d]+)");
				if (match.Success)
				{
					return int.TryParse(match.Groups["Form"].Value, out form);
				}
			}
			return false;
		}
		#endregion
	}

	/// <summary>
	/// Thrown by Load(Stream) when the XML is malformed or fails schema validation, with the
	/// underlying exception as inner.
	/// </summary>
	[Serializable]
	internal class NavDrilldownFormLoadException : BelroTiaException
	{
		public NavDrilldownFormLoadException( string message ) : base( message )
		{ }

		public NavDrilldownFormLoadException( string message, Exception inner ) : base( message, inner )
		{ }

		/// <summary>
		/// The serialization constructor passes the stored state to the base exception.
		/// </summary>
		protected NavDrilldownFormLoadException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
			: base( info, context )
		{ }
	}

	/// <summary>
	/// Thrown by LoadObjectFile when no table definition matches the expected object file layout.
	/// </summary>
	[Serializable]
	internal class InvalidNavObjectFileException : BelroTiaException
	{
		public InvalidNavObjectFileException( string message ) : base( message )
		{ }

		public InvalidNavObjectFileException( string message, Exception inner ) : base( message, inner )
		{ }

		protected InvalidNavObjectFileException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
			: base( info, context )
		{ }
	}
}
