/*
 * Maps physical database names to captions from the friendly-name tables, wires the schema's
 * on-demand events to loaders, and merges the provider's literals with configured ones. Each
 * friendly-name lookup reads a whole table through ReadFriendlyNameTable under impersonation and
 * narrows it with a DataView filter string built by GroupFilter and EscapeFilterValue, so a table
 * that cannot be read turns into null rather than an exception. HandleTablesRequested passes
 * GetObjectCaption to LoadTables as the caption callback and subscribes every returned table to
 * the field, key and value-caption handlers, which later run with that table as sender.
 * HandleLiteralsRequested first lets LoadSchemaLiteralsFromDatabase fill the literals from the
 * provider and then lets every non-empty setting win.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telrirex.Data.Shared;
using GartaDex;
using ADODB;

namespace Telrirex.Data.Ado
{
	internal abstract partial class AdoDataSource
	{
		#region Friendly names

		/// <summary>
		/// The friendly-name groups listed in the JETFPG table. A database without the table throws
		/// FriendlyNamesNotInstalledException.
		/// </summary>
		public virtual string[] GetFriendlyNameGroups()
		{
			VerifyConnectionOpen();
			using (var groups = ReadFriendlyNameTable(FriendlyNameTables.JetFriendlyPhysicalGroup.Id, null))
			{
				// Null means the read failed for any reason, not only that the table is absent,
				// since ReadFriendlyNameTable catches every exception.
				if (groups == null)
				{
					throw new FriendlyNamesNotInstalledException();
				}

				// The table is read unfiltered, so a group that appears on many rows is collapsed
				// by Distinct, and a DBNull cell becomes an empty string through Convert.ToString
				// and stays in the list.
				return groups.Rows.Cast<DataRow>()
					.Select(row => Convert.ToString(row[FriendlyNameTables.JetFriendlyPhysicalGroup.Fields.FriendlyPhysicalGroup]))
					.Distinct()
					.ToArray();
			}
		}

		/// <summary>
		/// Rows of JETTMAP for the configured group (columns TPN and TFN), or null when friendly
		/// names are off or the table cannot be read.
		/// </summary>
		protected virtual DataView GetFriendlyTableMap()
		{
			// With friendly names off, no table is read at all, and GetObjectCaption then falls
			// back to physical names.
			if (!Info.FriendlyNames)
			{
				return null;
			}

			// GroupFilter(null) keeps only the rows of the configured group and adds no table
			// condition.
			var map = ReadFriendlyNameTable(FriendlyNameTables.JetTableMap.Id, GroupFilter(null));
			return map == null ? null : new DataView(map);
		}

		/// <summary>
		/// Rows of JETFMAP for the configured group and the table (columns FPN and FFN), or null.
		/// </summary>
		protected virtual DataView GetFriendlyFieldMap(string tableName)
		{
			if (!Info.FriendlyNames)
			{
				return null;
			}

			// Filtering on both group and table stops field captions of other tables that use the
			// same field name from matching.
			var map = ReadFriendlyNameTable(FriendlyNameTables.JetFieldMap.Id, GroupFilter(tableName));
			return map == null ? null : new DataView(map);
		}

		/// <summary>
		/// The caption of the object in the map, or its own name when there is none.
		/// </summary>
		protected string GetObjectCaption(DataView map, string nameField, string captionField, string objectName)
		{
			if (Info.FriendlyNames && map != null)
			{
				// The filter on the shared view is replaced on each call, so one view serves every
				// lookup in a loop; quotes are doubled, e.g. O'Brien gives {nameField} =
				// 'O''Brien'.
				map.RowFilter = $"{nameField} = '{EscapeFilterValue(objectName)}'";
				if (map.Count > 0)
				{
					// When several rows match, the first row in view order wins.
					return Convert.ToString(map[0][captionField]);
				}
			}

			// Also the result when friendly names are off, the view is null or no row matches.
			return objectName;
		}

		private string GroupFilter(string tableName)
		{
			// The same group column name is used for every map read here; e.g. group A'B and table
			// Item give <group> = 'A''B' AND <table> = 'Item'.
			var filter = $"{FriendlyNameTables.JetTableMap.Fields.FriendlyPhysicalGroup} = '{EscapeFilterValue(Info.FriendlyGroupName)}'";
			if (tableName != null)
			{
				filter += $" AND {FriendlyNameTables.JetFieldMap.Fields.TablePhysicalName} = '{EscapeFilterValue(tableName)}'";
			}

			return filter;
		}

		private static string EscapeFilterValue(string value)
		{
			// Null is treated as empty, so a null name yields a filter that matches only empty
			// cells instead of throwing.
			return (value ?? string.Empty).Replace("'", "''");
		}

		/// <summary>
		/// Reads a friendly-name table whole and keeps the rows that pass the DataView filter. A
		/// database without the table gives null.
		/// </summary>
		private DataTable ReadFriendlyNameTable(string tableId, string rowFilter)
		{
			var result = new DataTable(tableId);
			try
			{
				// Impersonation covers both adapter creation and Fill, so the whole read runs
				// under the impersonated identity.
				using (Impersonator.Impersonate())
				using (var adapter = CreateDataAdapter("SELECT * FROM " + AdoSchema.QuoteIdentifier(tableId), Connection))
				{
					adapter.Fill(result);
				}
			}
			catch (Exception)
			{
				// Any failure, whether a missing table, a lost connection or a permission error,
				// is reported as null, and the partly filled table is disposed so the caller never
				// sees it.
				result.Dispose();
				return null;
			}

			if (string.IsNullOrEmpty(rowFilter))
			{
				// An unfiltered read hands the original table to the caller, who then owns and
				// disposes it.
				return result;
			}

			using (result)
			{
				// ToTable copies only the rows that pass the filter into a new table, so the full
				// table can be disposed; a filter naming an unknown column throws here, outside
				// the try.
				return new DataView(result, rowFilter, null, DataViewRowState.CurrentRows).ToTable(tableId);
			}
		}

		#endregion

		#region Schema event handlers

		protected virtual void HandleTablesRequested(object sender, ItemsRequestedEventArgs<List<TableInfo>> e)
		{
			// Impersonation spans the enumeration and not only the call, so any reads done while
			// MoveNext runs also use it.
			using (Impersonator.Impersonate())
			using (var tableMap = GetFriendlyTableMap())
			{
				// The caption callback closes over tableMap, which is disposed at the end of this
				// block, so captions have to be fetched during this loop.
				var tableEnumerator = LoadTables(tableName => GetObjectCaption(tableMap,
					FriendlyNameTables.JetTableMap.Fields.TablePhysicalName, FriendlyNameTables.JetTableMap.Fields.TableFriendlyName, tableName));
				while (tableEnumerator.MoveNext())
				{
					var table = tableEnumerator.Current;
					table.DisplayFormat = Info.FriendlyNameDisplayFormat;
					table.DisplayRecordCount = Info.DisplayRecordCount;
					// Loading of fields, keys and value captions is deferred: these handlers run
					// later with this table as sender, which is why each of them checks the
					// sender's type.
					table.FieldsRequested += HandleFieldsRequested;
					table.PrimaryKeyRequested += HandlePrimaryKeyRequested;
					table.ForeignKeysRequested += HandleForeignKeysRequested;
					table.ValueCaptionsRequested += HandleValueCaptionsRequested;
					table.IsFavorite = this.IsFavorite(table);
					e.Items.Add(table);
				}
			}
		}

		protected virtual void HandleFieldsRequested(object sender, ItemsRequestedEventArgs<List<FieldInfo>> e)
		{
			// Unlike the key handlers, which quietly return, a wrong sender here is treated as an
			// error.
			var table = sender as AdoTableInfo;
			if (table == null)
			{
				throw new ArgumentException("A Jet.Data.Ado.AdoTableInfo object was expected.", "sender");
			}

			using (Impersonator.Impersonate())
			using (var fieldMap = GetFriendlyFieldMap(table.Name))
			{
				// Each table reads its own field map, filtered by group and table name, once per
				// request.
				var fieldEnumerator = LoadFields(table, fieldName => GetObjectCaption(fieldMap,
					FriendlyNameTables.JetFieldMap.Fields.FieldPhysicalName, FriendlyNameTables.JetFieldMap.Fields.FieldFriendlyName, fieldName));
				while (fieldEnumerator.MoveNext())
				{
					var field = fieldEnumerator.Current;
					field.DisplayFormat = Info.FriendlyNameDisplayFormat;
					field.IsFavorite = this.IsFavorite(table, field);
					e.Items.Add(field);
				}
			}
		}

		protected virtual void HandlePrimaryKeyRequested(object sender, ItemsRequestedEventArgs<FieldCollection> e)
		{
			// Any other sender leaves the key list empty.
			if (!(sender is AdoTableInfo table))
			{
				return;
			}

			var keyEnumerator = LoadPrimaryKey(table);
			while (keyEnumerator.MoveNext())
			{
				// Null or empty column names from LoadPrimaryKey are dropped rather than added as
				// key fields.
				if (!string.IsNullOrEmpty(keyEnumerator.Current))
				{
					e.Items.Add(keyEnumerator.Current);
				}
			}
		}

		protected virtual void HandleForeignKeysRequested(object sender, ItemsRequestedEventArgs<TableLinkCollection> e)
		{
			if (!(sender is AdoTableInfo table))
			{
				return;
			}

			// The base LoadForeignKeys yields nothing, so tables have no links unless a subclass
			// overrides it.
			var linkEnumerator = LoadForeignKeys(table);
			while (linkEnumerator.MoveNext())
			{
				e.Items.Add(linkEnumerator.Current);
			}
		}

		/// <summary>
		/// Value captions come from JETVMAP (VPN to VFN) for the group, table and field, and only
		/// when friendly names are on.
		/// </summary>
		protected virtual void HandleValueCaptionsRequested(object sender, ValueCaptionEventArgs e)
		{
			// Returns before any read when friendly names are off, which leaves ValueCaptions
			// unchanged.
			if (!(sender is AdoTableInfo table) || !Info.FriendlyNames)
			{
				return;
			}

			// Example: group G, table Item and field Status give <group> = 'G' AND <table> =
			// 'Item' AND <field> = 'Status'.
			var filter = GroupFilter(table.Name) + $" AND {FriendlyNameTables.JetValueMap.Fields.FieldPhysicalName} = '{EscapeFilterValue(e.FieldId)}'";
			using (var valueMap = ReadFriendlyNameTable(FriendlyNameTables.JetValueMap.Id, filter))
			{
				if (valueMap == null)
				{
					// A failed read means no captions rather than an error.
					return;
				}

				foreach (DataRow row in valueMap.Rows)
				{
					// Only integer values get captions: a row with value 3 and caption Open sets
					// ValueCaptions[3] to Open, a later row for 3 overwrites it, and non-numeric
					// values are skipped.
					if (int.TryParse(Convert.ToString(row[FriendlyNameTables.JetValueMap.Fields.ValuePhysicalName]), out int value))
					{
						e.ValueCaptions[value] = Convert.ToString(row[FriendlyNameTables.JetValueMap.Fields.ValueFriendlyName]);
					}
				}
			}
		}

		#endregion

		#region Literals

		/// <summary>
		/// The provider's literals first, then every literal the settings give a value replaces
		/// the provider's.
		/// </summary>
		private void HandleLiteralsRequested(object sender, ItemsRequestedEventArgs<AdoDataSourceSchemaLiterals> e)
		{
			var literals = e.Items;
			try
			{
				using (Impersonator.Impersonate())
				{
					LoadSchemaLiteralsFromDatabase(literals);
				}
			}
			catch (Exception exception)
			{
				// A provider that fails to report literals is logged and is not fatal; the
				// settings below still apply over whatever was set before the failure.
				TelrirexLogger.Instance.Log(exception);
			}

			// Order matters: provider values are loaded first so that these assignments let the
			// settings win.
			literals.QuotePrefix = Override(Info.QuotePrefix, literals.QuotePrefix);
			literals.QuoteSuffix = Override(Info.QuoteSuffix, literals.QuoteSuffix);
			literals.LikePercent = Override(Info.LikePercent, literals.LikePercent);
			literals.EscapePercentPrefix = Override(Info.EscapePercentPrefix, literals.EscapePercentPrefix);
			literals.EscapePercentSuffix = Override(Info.EscapePercentSuffix, literals.EscapePercentSuffix);
			literals.LikeUnderscore = Override(Info.LikeUnderscore, literals.LikeUnderscore);
			literals.EscapeUnderscorePrefix = Override(Info.EscapeUnderscorePrefix, literals.EscapeUnderscorePrefix);
			literals.EscapeUnderscoreSuffix = Override(Info.EscapeUnderscoreSuffix, literals.EscapeUnderscoreSuffix);
			literals.DatePrefix = Override(Info.DatePrefix, literals.DatePrefix);
			literals.DateSuffix = Override(Info.DateSuffix, literals.DateSuffix);
			literals.DBTrue = Override(Info.DBTrue, literals.DBTrue);
			literals.DBFalse = Override(Info.DBFalse, literals.DBFalse);
			literals.TrimFormatString = Override(Info.TrimFormatString, literals.TrimFormatString);
			literals.DateFormat = Override(Info.DateFormat, literals.DateFormat);
			literals.UnicodeLiteralEscape = Override(Info.UnicodeLiteralEscape, literals.UnicodeLiteralEscape);
		}

		private static string Override(string setting, string literal)
		{
			// A null or empty setting keeps the provider's literal; e.g. a setting of ` replaces a
			// provider prefix of [, while an empty setting keeps [.
			return string.IsNullOrEmpty(setting) ? literal : setting;
		}

		/// <summary>
		/// Reads the quote and LIKE escape literals the provider reports. Subclasses set the ones
		/// their database needs.
		/// </summary>
		protected virtual void LoadSchemaLiteralsFromDatabase(AdoDataSourceSchemaLiterals literals)
		{
			// Without interop, the literals keep whatever they already hold.
			if (!CanUseAdoInterop)
			{
				return;
			}

			using (var connection = GetInteropConnection())
			{
				// Column 0 holds the literal name and column 1 its value.
				object[,] rows = connection.GetSchemaRows(SchemaEnum.adSchemaDBInfoLiterals, null, new object[] { 0, 1 });
				// The result is indexed [column, row], so dimension 1 counts the rows.
				for (int row = 0; row < rows.GetLength(1); row++)
				{
					var value = rows[1, row] as string;
					// A value that is not a string, including a missing value, leaves the current
					// literal untouched.
					if (value == null)
					{
						continue;
					}

					// Names match regardless of case, names other than the eight below are
					// ignored, and a repeated name keeps its last value.
					switch (Convert.ToString(rows[0, row]).ToUpperInvariant())
					{
						case "QUOTE_PREFIX":
							literals.QuotePrefix = value;
							break;
						case "QUOTE_SUFFIX":
							literals.QuoteSuffix = value;
							break;
						case "LIKE_PERCENT":
							literals.LikePercent = value;
							break;
						case "LIKE_UNDERSCORE":
							literals.LikeUnderscore = value;
							break;
						case "ESCAPE_PERCENT_PREFIX":
							literals.EscapePercentPrefix = value;
							break;
						case "ESCAPE_PERCENT_SUFFIX":
							literals.EscapePercentSuffix = value;
							break;
						case "ESCAPE_UNDERSCORE_PREFIX":
							literals.EscapeUnderscorePrefix = value;
							break;
						case "ESCAPE_UNDERSCORE_SUFFIX":
							literals.EscapeUnderscoreSuffix = value;
							break;
					}
				}
			}
		}

		#endregion

		#region Interop connection

		/// <summary>
		/// The OLE DB style connection string the interop connection is made from.
		/// </summary>
		protected virtual string GetInteropConnectionString()
		{
			return (string)Info.AdoConnectionString;
		}

		protected virtual AdoInteropConnection GetInteropConnection()
		{
			// A new connection is made on each call, and the caller disposes it, as
			// LoadSchemaLiteralsFromDatabase does with using.
			return new AdoInteropConnection(GetInteropConnectionString());
		}

		#endregion
	}
}
