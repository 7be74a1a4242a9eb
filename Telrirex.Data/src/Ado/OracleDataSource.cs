/*
 * Connects the generic ADO data source to Oracle through System.Data.OracleClient. It opens
 * connections, builds adapters, and reads table, view, column and primary key metadata from the
 * provider's GetSchema collections. Each loader impersonates, opens its own connection and yields
 * results lazily, so the connection stays open until the caller finishes enumerating or disposes
 * the enumerator. OracleDataSourceSchema supplies the Oracle type rules for building SQL text: it
 * maps field categories to OracleDbType codes, sorts codes into numeric, text, date, binary and
 * Unicode groups, and formats or parses literal values.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using System;
using Telrirex.Data.Shared.Ado;
using FieldClass = Telrirex.Data.FieldClass;
using FieldInfo = Telrirex.Data.FieldInfo;

namespace Telrirex.Data.Ado {
	internal class OracleDataSource : AdoDataSource {
		#region Constants
		private const string ColumnMetaDataCollection = "Columns";
		private const string TableMetaDataCollection = "Tables";
		private const string ViewMetaDataCollection = "Views";
		private const string PrimaryKeysMetaDataCollection = "PRIMARYKEYS";
		private const string IndexColumnsMetaDataCollection = "INDEXCOLUMNS";
		private const string TableNameColumn = "TABLE_NAME";
		private const string OwnerNameColumn = "OWNER";
		private const string ViewNameColumn = "VIEW_NAME";
		private const string FieldNameColumn = "COLUMN_NAME";
		private const string FieldTypeColumn = "DATATYPE";
		private const string FieldTypeNameColumn = "TYPENAME";
		private const string ProviderFieldTypeColumn = "PROVIDERDBTYPE";
		private const string IndexNameColumn = "INDEX_NAME";
		#endregion
		public OracleDataSource(AdoDataSourceInfo info) : base(info, new OracleDataSourceSchema()) {
		}
		protected override string ConnectionString { get { return Info.ProviderConnectionString; } }
		protected override DbDataAdapter CreateDataAdapter(string query, DbConnection connection) {
			return new OracleDataAdapter(query, (OracleConnection)connection);
		}
		protected override DbConnection CreateConnection() {
			return new OracleConnection(ConnectionString);
		}
		/// <summary>
		/// Yields all tables first, then all views, with each caption taken from the callback.
		/// Views pass true for IsView and null for RecordCount, and both kinds pass a null catalog.
		/// </summary>
		protected override IEnumerator<AdoTableInfo> LoadTables(GetObjectCaptionDelegate getObjectCaption) {
			using(Impersonator.Impersonate()) {
				using(OracleConnection connection = (OracleConnection)CreateConnection()) {
					connection.Open();
					foreach(DataRow row in connection.GetSchema(TableMetaDataCollection).Rows) {
						string tableName = row[TableNameColumn] as string;
						string ownerName = row[OwnerNameColumn] as string;
						string caption = getObjectCaption(tableName);
						yield return new AdoTableInfo(tableName, caption, null, ownerName, Info.CaseSensitiveSchema);
					}
					foreach(DataRow row in connection.GetSchema(ViewMetaDataCollection).Rows) {
						string viewName = row[ViewNameColumn] as string;
						string ownerName = row[OwnerNameColumn] as string;
						string caption = getObjectCaption(viewName);
						yield return new AdoTableInfo(viewName, caption, null, ownerName, Info.CaseSensitiveSchema, true, null);
					}
				}
			}
		}
		protected override IEnumerator<FieldInfo> LoadFields(AdoTableInfo table, GetObjectCaptionDelegate getObjectCaption) {
			// table.Schema fills the owner slot and table.Name the table slot. The null third slot
			// leaves column names unfiltered, so every column of the table is returned.
			string[] restrictions = new string[] { table.Schema, table.Name, null };
			using(Impersonator.Impersonate()) {
				using(OracleConnection connection = (OracleConnection)CreateConnection()) {
					connection.Open();
					DataTable columnTable = connection.GetSchema(ColumnMetaDataCollection, restrictions);
					// The DataTypes collection is read once per call and then filtered for each
					// column, rather than queried again per column.
					DataTable typeTable = connection.GetSchema(DbMetaDataCollectionNames.DataTypes);
					foreach(DataRow row in columnTable.Rows) {
						string name = row[FieldNameColumn] as string;
						string typename = row[FieldTypeColumn] as string;
						// Selects the DataTypes row whose TYPENAME equals the column's DATATYPE
						// text. For example, a DATATYPE of VARCHAR2 keeps only the VARCHAR2 row.
						typeTable.DefaultView.RowFilter = string.Format("{0} = '{1}'", FieldTypeNameColumn, typename);
						// GetHashCode on an int-backed enum returns its numeric value. A type with
						// no DataTypes match therefore gets Unknown's code, which IsBinaryType
						// counts as binary.
						int providerType = typeTable.DefaultView.Count > 0 ? (int)typeTable.DefaultView[0][ProviderFieldTypeColumn] : OracleDbType.Unknown.GetHashCode();
						string caption = getObjectCaption(name);
						yield return new FieldInfo(name, caption, providerType, Info.CaseSensitiveSchema);
					}
				}
			}
		}
		/// <summary>
		/// Only the first PRIMARYKEYS row is used. Its INDEX_NAME then drives an INDEXCOLUMNS
		/// lookup, and column names are yielded in that table's row order. A table with no primary
		/// key yields nothing.
		/// </summary>
		protected override IEnumerator<string> LoadPrimaryKey(AdoTableInfo table) {
			string[] restrictions = new string[] { table.Schema, table.Name, null };
			using(Impersonator.Impersonate()) {
				using(OracleConnection connection = (OracleConnection)CreateConnection()) {
					connection.Open();
					DataTable keyTable = connection.GetSchema(PrimaryKeysMetaDataCollection, restrictions);
					if(keyTable.Rows.Count > 0) {
						string indexName = (string)keyTable.Rows[0][IndexNameColumn];
						// Sets the index name, table owner and table name slots. The first and
						// last slots stay null, so any index owner and every column of that index
						// match.
						restrictions = new string[] { null, indexName, table.Schema, table.Name, null };
						DataTable columnTable = connection.GetSchema(IndexColumnsMetaDataCollection, restrictions);
						foreach(DataRow row in columnTable.Rows) {
							yield return row[FieldNameColumn] as string;
						}
					}
				}
			}
		}
		/// <summary>
		/// The base values are loaded first, and the Oracle date and Unicode settings then
		/// overwrite them. The .NET format yyyy-MM-dd HH:mm:ss lines up field by field with the
		/// TO_DATE mask, with HH and HH24 both being 24-hour hours.
		/// </summary>
		protected override void LoadSchemaLiteralsFromDatabase(AdoDataSourceSchemaLiterals literals) {
			base.LoadSchemaLiteralsFromDatabase(literals);
			literals.DatePrefix = "TO_DATE('";
			literals.DateSuffix = "', 'YYYY-MM-DD HH24:MI:SS')";
			literals.DateFormat = "yyyy-MM-dd HH:mm:ss";
			literals.UnicodeLiteralEscape = "N";
		}
	}
	internal class OracleDataSourceSchema : AdoDataSourceSchema {
		/// <summary>
		/// The parameterless form builds a case-insensitive schema.
		/// </summary>
		public OracleDataSourceSchema() : this(false) {
		}
		public OracleDataSourceSchema(bool caseSensitive) : base(caseSensitive, false) {
		}
		/// <summary>
		/// Date becomes DateTime, Numeric and Decimal both become Number, and every other category
		/// falls back to VarChar. All results are Normal fields.
		/// </summary>
		public override FieldInfo CreateField(string name, FieldCategories category) {
			switch (category) {
				case FieldCategories.Date:
					return new FieldInfo(name, OracleDbType.DateTime.GetHashCode(), FieldClass.Normal);
				case FieldCategories.Numeric:
				case FieldCategories.Decimal:
					return new FieldInfo(name, OracleDbType.Number.GetHashCode(), FieldClass.Normal);
				default:
					return new FieldInfo(name, OracleDbType.VarChar.GetHashCode(), FieldClass.Normal);
			}
		}
		/// <summary>
		/// Writes the alias after a single space with no AS keyword, for example "ORDERS o".
		/// </summary>
		protected override string AliasTable(string table, string alias) {
			return table + " " + alias;
		}
		/// <summary>
		/// Character types use the non-Unicode string form, while NChar, NClob and NVarChar use the
		/// Unicode form. Codes not listed, including IntervalYearToMonth, are returned unquoted.
		/// </summary>
		protected override string FormatLiteral(int fieldType, string literal) {
			switch ((OracleDbType)fieldType) {
				case OracleDbType.DateTime:
				case OracleDbType.Timestamp:
				case OracleDbType.TimestampWithLocalTimeZone:
				case OracleDbType.TimestampWithTimeZone:
					return Literals.FormatDate(literal);
				case OracleDbType.Char:
				case OracleDbType.Clob:
				case OracleDbType.Long:
				case OracleDbType.VarChar:
				case OracleDbType.RowId:
					return Literals.FormatString(literal, false);
				case OracleDbType.NChar:
				case OracleDbType.NClob:
				case OracleDbType.NVarChar:
					return Literals.FormatString(literal, true);
				case OracleDbType.Number:
				case OracleDbType.Float:
					return Literals.FormatRealNumber(literal);
				default:
					return literal;
			}
		}
		/// <summary>
		/// IntervalYearToMonth counts as numeric, which matches ParseFieldValue converting it with
		/// Convert.ToInt32.
		/// </summary>
		protected override bool IsNumericType(int fieldType) {
			switch ((OracleDbType)fieldType) {
				case OracleDbType.IntervalYearToMonth:
				case OracleDbType.Number:
				case OracleDbType.Float:
					return true;
				default:
					return false;
			}
		}
		/// <summary>
		/// Unknown is included here, so columns whose type LoadFields could not resolve are handled
		/// as binary.
		/// </summary>
		protected override bool IsBinaryType(int fieldType) {
			switch ((OracleDbType)fieldType) {
				case OracleDbType.BFile:
				case OracleDbType.Blob:
				case OracleDbType.LongRaw:
				case OracleDbType.Raw:
				case OracleDbType.Unknown:
					return true;
				default:
					return false;
			}
		}
		protected override bool IsTextType(int fieldType) {
			switch ((OracleDbType)fieldType) {
				case OracleDbType.Char:
				case OracleDbType.Clob:
				case OracleDbType.Long:
				case OracleDbType.NChar:
				case OracleDbType.NClob:
				case OracleDbType.NVarChar:
				case OracleDbType.RowId:
				case OracleDbType.VarChar:
					return true;
				default:
					return false;
			}
		}
		protected override bool IsDateType(int fieldType) {
			switch ((OracleDbType)fieldType) {
				case OracleDbType.DateTime:
				case OracleDbType.Timestamp:
				case OracleDbType.TimestampWithLocalTimeZone:
				case OracleDbType.TimestampWithTimeZone:
					return true;
				default:
					return false;
			}
		}
		/// <summary>
		/// No Oracle type code is treated as a GUID.
		/// </summary>
		protected override bool IsGuidType(int fieldType) {
			return false;
		}
		/// <summary>
		/// The Convert calls use the culture argument, or the current culture when it is null,
		/// and malformed input throws a FormatException.
		/// </summary>
		protected override object ParseFieldValue(int fieldType, string value, System.Globalization.CultureInfo culture) {
			// Interval day-to-second text becomes a TimeSpan, and unlisted codes keep the raw
			// string. For a Number field under de-DE, "1,5" parses to 1.5m.
			switch ((OracleDbType)fieldType) {
				case OracleDbType.IntervalDayToSecond:
					return TimeSpan.Parse(value, culture);
				case OracleDbType.IntervalYearToMonth:
					return Convert.ToInt32(value, culture);
				case OracleDbType.DateTime:
				case OracleDbType.Timestamp:
				case OracleDbType.TimestampWithLocalTimeZone:
				case OracleDbType.TimestampWithTimeZone:
					return Convert.ToDateTime(value, culture);
				case OracleDbType.Number:
				case OracleDbType.Float:
					return Convert.ToDecimal(value, culture);
				default:
					return value;
			}
		}
		/// <summary>
		/// Matches exactly the three types that FormatLiteral passes to FormatString with the
		/// Unicode flag set.
		/// </summary>
		protected override bool IsUnicodeType(int fieldType) {
			switch ((OracleDbType)fieldType) {
				case OracleDbType.NChar:
				case OracleDbType.NClob:
				case OracleDbType.NVarChar:
					return true;
				default:
					return false;
			}
		}
	}
}
