/*
 * Reads table, column and primary key metadata from an ODBC source, and creates ODBC connections
 * and adapters for the shared ADO data source base. Table and key lists come from ADO schema
 * rowsets through the interop connection. Column lists come from running a schema-only query over
 * an ODBC connection. Each loader is an iterator, so its impersonation and connection start at the
 * first MoveNext and stay open until enumeration ends or the enumerator is disposed.
 */
using Telrirex.Data.Shared.Ado;
using GartaDex;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;

using ADODB;

namespace Telrirex.Data.Ado
{
	internal class OdbcDataSource : AdoDataSource
	{
		#region Constants
		/// <summary>
		/// These are column names in the table returned by GetSchemaTable. ProviderType holds the
		/// numeric type code that becomes each field's type.
		/// </summary>
		private const string FieldNameColumn = "ColumnName";
		private const string FieldTypeColumn = "ProviderType";
		#endregion Constants

		#region Constructor
		public OdbcDataSource( AdoDataSourceInfo info )
			: base( info, new OdbcDataSourceSchema( info.CaseSensitiveSchema ) )
		{ }
		#endregion Constructor

		#region Properties
		protected override string ConnectionString
		{
			get { return this.Info.ProviderConnectionString; }
		}
		#endregion Properties

		#region Methods
		protected override System.Data.Common.DbDataAdapter CreateDataAdapter( string query, System.Data.Common.DbConnection connection )
		{
			return new OdbcDataAdapter( query, (OdbcConnection)connection );
		}

		protected override System.Data.Common.DbConnection CreateConnection()
		{
			return new OdbcConnection( this.ConnectionString );
		}

		protected override IEnumerator<AdoTableInfo> LoadTables( GetObjectCaptionDelegate getObjectCaption )
		{
			using (Impersonator.Impersonate())
			{
				using (AdoInteropConnection connection = this.GetInteropConnection() )
				{
					// catalog, schema, table name and table type
					object[] schemaIndices = new object[] { 0, 1, 2, 3 };

					// The result is indexed field first and row second, as the reads below show,
					// so GetLength(1) is the row count.
					object[,] rows = connection.GetSchemaRows( SchemaEnum.adSchemaTables, null, schemaIndices );

					for (int nextRow = 0; nextRow < rows.GetLength( 1 ); nextRow++)
					{
						string catalog = rows[0, nextRow] as string;
						string schema = rows[1, nextRow] as string;
						string name = rows[2, nextRow] as string;
						// Any table type other than VIEW, including a null one, counts as a table.
						bool isView = (rows[3, nextRow] as string == "VIEW");
						string caption = getObjectCaption( name );
						yield return new AdoTableInfo( name, caption, catalog, schema, this.Info.CaseSensitiveSchema, isView );
					}
				}
			}
		}

		protected override IEnumerator<FieldInfo> LoadFields( AdoTableInfo table, GetObjectCaptionDelegate getObjectCaption )
		{
			using (Impersonator.Impersonate())
			{
				using (OdbcConnection connection = (OdbcConnection)this.CreateConnection())
				{
					connection.Open();

					// With SchemaOnly the reader returns only column metadata, so no table rows
					// are read.
					OdbcCommand cmd = new OdbcCommand( "SELECT * FROM " + AdoSchema.QualifyTable( table ), connection );

					OdbcDataReader reader = cmd.ExecuteReader( CommandBehavior.SchemaOnly );

					DataTable columns = reader.GetSchemaTable();
					foreach (DataRow row in columns.Rows)
					{
						int fieldType = Convert.ToInt32( row[FieldTypeColumn] );
						string name = Convert.ToString( row[FieldNameColumn] );
						string caption = getObjectCaption( name );
						yield return new FieldInfo( name, caption, fieldType, this.Info.CaseSensitiveSchema );
					}
				}
			}
		}

		protected override IEnumerator<string> LoadPrimaryKey( AdoTableInfo table )
		{
			using (Impersonator.Impersonate())
			{
				using (AdoInteropConnection connection = this.GetInteropConnection())
				{
					// Asks for only the fourth rowset field, so rows[0, n] holds one key column
					// name per row.
					object[] schemaIndices = new object[] { 3 };

					// restrict search with our table qualifications
					object[] restrictions = new object[] { table.Catalog, table.Schema, table.Name };

					object[,] rows;
					try
					{
						rows = connection.GetSchemaRows( SchemaEnum.adSchemaPrimaryKeys, restrictions, schemaIndices );
					}
					catch (BelroTiaException)
					{
						// some ODBC drivers don't support this
						yield break;
					}

					for (int nextRow = 0; nextRow < rows.GetLength( 1 ); nextRow++)
					{
						yield return rows[0, nextRow] as string;
					}
				}
			}
		}
		#endregion Methods
	}
}
