/*
 * Reads tables, columns and primary keys through OLE DB schema calls, and creates OLE DB
 * connections and adapters for the shared ADO data source base. Table loading can also attach a
 * record count to each table, looked up in the OLE DB Statistics schema table, which is fetched
 * once per call. The protected constructor lets a subclass pass its own OleDataSourceSchema. As
 * iterators, the loaders open their impersonation and connection only when enumeration starts and
 * hold them until it ends.
 */
using Telrirex.Data.Shared.Ado;
using GartaDex;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace Telrirex.Data.Ado
{
	internal class OleDataSource : AdoDataSource
	{
		#region Constants
		/// <summary>
		/// These are column names of the OLE DB schema tables. The first three also build the
		/// filter in TryLoadRecordCount.
		/// </summary>
		protected const string TableNameColumn = "TABLE_NAME";
		protected const string CatalogNameColumn = "TABLE_CATALOG";
		protected const string SchemaNameColumn = "TABLE_SCHEMA";
		protected const string TableTypeColumn = "TABLE_TYPE";

		protected const string FieldNameColumn = "COLUMN_NAME";
		protected const string FieldTypeColumn = "DATA_TYPE";
		#endregion Constants

		#region Constructor
		public OleDataSource( AdoDataSourceInfo info )
			: this( info, new OleDataSourceSchema( info.CaseSensitiveSchema ) )
		{ }

		protected OleDataSource( AdoDataSourceInfo info, OleDataSourceSchema schema )
			: base( info, schema )
		{ }
		#endregion Constructor

		#region Methods
		protected override System.Data.Common.DbDataAdapter CreateDataAdapter( string query, System.Data.Common.DbConnection connection )
		{
			return new OleDbDataAdapter( query, (OleDbConnection)connection );
		}

		protected override System.Data.Common.DbConnection CreateConnection()
		{
			return new OleDbConnection( this.ConnectionString );
		}

		protected override IEnumerator<AdoTableInfo> LoadTables( GetObjectCaptionDelegate getObjectCaption )
		{
			bool loadCount = true;
			uint? count = null;
			DataTable statisticsTable = null;
			using (Impersonator.Impersonate())
			{
				using (OleDbConnection connection = (OleDbConnection)this.CreateConnection())
				{
					connection.Open();

					// If the provider can't return statistics, counting is switched off for every
					// table, but the listing still goes on.
					try
					{
						statisticsTable = connection.GetOleDbSchemaTable( OleDbSchemaGuid.Statistics, null );
					}
					catch
					{
						loadCount = false;
					}

					foreach (DataRow row in connection.GetSchema( "Tables" ).Rows)
					{
						// Reset for each row, so a view or a skipped table never reports the
						// previous table's count.
						count = null;

						string name = row[TableNameColumn] as string;
						string catalog = row[CatalogNameColumn] as string;
						string schema = row[SchemaNameColumn] as string;
						string caption = getObjectCaption( name );
						bool isView = (row[TableTypeColumn] as string == "VIEW");

						if (loadCount && !isView)
						{
							// Counts are looked up only when empty tables are to be hidden or
							// counts displayed.
							if (this.Info.DisplayEmptyTables == false || this.Info.DisplayRecordCount == true )
							{
								// The first failed lookup sets loadCount to false, so every later
								// table in this listing is returned with no count.
								loadCount = this.TryLoadRecordCount( statisticsTable, catalog, schema, name, out count );
							}
						}

						yield return new AdoTableInfo( name, caption, catalog, schema, this.Info.CaseSensitiveSchema, isView, count );
					}
				}
			}
		}

		protected override IEnumerator<FieldInfo> LoadFields( AdoTableInfo table, GetObjectCaptionDelegate getObjectCaption )
		{
			// The trailing null leaves the column name unrestricted, so all columns of the one
			// table come back.
			string[] restrictions = new string[] { table.Catalog, table.Schema, table.Name, null };

			using (Impersonator.Impersonate())
			{
				using (OleDbConnection connection = (OleDbConnection)this.CreateConnection())
				{
					connection.Open();

					// we filter on the table using restrictions
					// four restrictions are available on Columns: TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME
					DataTable schema = connection.GetSchema( "Columns", restrictions );

					foreach (DataRow row in schema.Rows)
					{
						string name = row[FieldNameColumn] as string;
						int fieldType = Convert.ToInt32( row[FieldTypeColumn] );
						string caption = getObjectCaption( name );
						yield return new FieldInfo( name, caption, fieldType, this.Info.CaseSensitiveSchema );
					}
				}
			}
		}

		protected override IEnumerator<string> LoadPrimaryKey( AdoTableInfo table )
		{
			object[] restrictions = new object[] { table.Catalog, table.Schema, table.Name };

			using (Impersonator.Impersonate())
			{
				using (OleDbConnection connection = (OleDbConnection)this.CreateConnection())
				{
					connection.Open();

					DataTable schema = connection.GetOleDbSchemaTable( OleDbSchemaGuid.Primary_Keys, restrictions );

					foreach (DataRow row in schema.Rows)
					{
						yield return row[FieldNameColumn] as string;
					}
				}
			}
		}

		/// <summary>
		/// Builds a DataTable.Select filter for the table's row in the statistics table, doubling
		/// single quotes as that filter syntax needs. For a null catalog, schema dbo and name
		/// O'Neil it reads TABLE_CATALOG IS NULL AND TABLE_SCHEMA = 'dbo' AND TABLE_NAME =
		/// 'O''Neil'.
		/// </summary>
		private bool TryLoadRecordCount( DataTable statisticsTable, string catalog, string schema, string name, out uint? count )
		{
			try
			{
				string catalogRestriction = catalog == null ? "IS NULL" : string.Format( "= '{0}'", catalog.Replace( "'", "''" ) );
				string schemaRestriction = schema == null ? "IS NULL" : string.Format( "= '{0}'", schema.Replace( "'", "''" ) );

				string selectString = string.Format( "{0} {1} AND {2} {3} AND {4} = '{5}'",
					CatalogNameColumn,
					catalogRestriction,
					SchemaNameColumn,
					schemaRestriction,
					TableNameColumn,
					name == null ? null : name.Replace( "'", "''" )
				);

				DataRow[] rows = statisticsTable.Select( selectString );

				// there may not be any rows returned
				if (rows.Length > 0)
				{
					// Takes the fourth column of the first matching row as the count. No match
					// gives a null count but still returns true.
					count = Convert.ToUInt32( rows[0][3] );
				}
				else
				{
					count = null;
				}

				return true;
			}
			catch
			{
				// Any exception, from the filter or the conversion, yields no count and false,
				// which makes LoadTables stop counting.
				count = null;
				return false;
			}
		}
		#endregion Methods
	}
}
