/*
 * Builds and runs the ADO queries behind Nav table-data security: permission rows for a set of
 * role IDs, the Windows user and group SID filter, a license-type check and Nav-style password
 * hashes. The central path is TryGetAdoQuery. It resolves a Nav query's table, fields and filters,
 * then either builds an equivalent direct ADO QueryInfo through CreateAdoQuery and the
 * ConvertToAdo helpers, or returns false when calculated, formula or filtered FlowFields need
 * another path. The remaining methods are small helpers for that path: limit arithmetic,
 * dimension-to-link conversion, extension-table joins and recursive query logging.
 */
using Telrirex.Data.Ado;
using Telrirex.Data.Shared.Nav;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using GartaDex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace Telrirex.Data.Nav
{
	internal partial class NavSqlDataSource : NavRtcDataSourceBase
	{
		#region methods

		/// <summary>
		/// Returns true only when the user row found below has License Type 3. Any exception,
		/// including a missing row, a null name or a non-int result, is swallowed and yields false.
		/// </summary>
		private bool IsWindowsGroupLicense()
		{
			try
			{
				var userName = "";
				var userSid = "";

				// The Index query is only completed after the identity comparison below adds its
				// "User Name" filter.
				var licenseTypeQuery = new QueryInfo(QueryTypes.Index, "User", "License Type");
				var userLicenseTypeQuery = new QueryInfo(QueryTypes.SingleField, "User", "User Name");
				userLicenseTypeQuery.StringFilters.Add("License Type", "3");

				// Takes the first user name whose License Type is "3", or null when there is none.
				// Despite the variable name, it holds a user name, not a license type.
				var licenseType = ((object[])ExecuteAdoQuery(userLicenseTypeQuery)).FirstOrDefault()?.ToString();

				using (var windowsIdentity = WindowsIdentity.GetCurrent())
				{
					// Two candidate forms of the current account: the domain form with the name
					// upper-cased, and the machine form with the name's case unchanged.
					var userDomainUPN = Environment.UserDomainName + "\\" + windowsIdentity.GetUsername().ToUpper();
					var machineUPN = Environment.MachineName + "\\" + windowsIdentity.GetUsername();

					if (userDomainUPN == licenseType)
					{
						userName = windowsIdentity.GetUsername().ToUpper();
						userSid = Environment.UserDomainName + "\\" + userName;
					}
					else if (machineUPN == licenseType)
					{
						userName = windowsIdentity.GetUsername();
						userSid = Environment.MachineName + "\\" + userName;
					}
					else
					{
						// With no match, the fetched user name itself becomes the filter, so the
						// check below runs against that user's row.
						userSid = licenseType;
					}
				}

				licenseTypeQuery.StringFilters.Add("User Name", userSid);

				// The cast assumes the Index query yields an int. Any other result throws and is
				// caught below.
				var result = (int)ExecuteAdoQuery(licenseTypeQuery);

				return result == 3;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Concatenates the three permission sources into one n×3 array in this order: system, then
		/// user-defined, then extension rows.
		/// </summary>
		private object[,] ExecutePermissionQueries(object[] roleIds)
		{
			TelrirexLogger.Instance.Log(delegate { return ""; });

			var roleFilter = GetRoleFilter(roleIds);

			var systemPermissionData = ExecuteSystemPermissionQuery(roleFilter);
			var userDefinedPermissionData = ExecuteUserDefinedPermissionQuery(roleFilter);
			var extensionPermissionData = ExecuteExtensionPermissionQuery(roleFilter);

			// Each source has three columns (Object ID, Read Permission, Security Filter). The row
			// count is the sum of the three, and an absent source adds zero rows.
			var outputData = new object[systemPermissionData.GetLength(0) + userDefinedPermissionData.GetLength(0) + extensionPermissionData.GetLength(0), 3];

			// Array.Copy treats a 2-D array as row-major and counts elements, not rows. With 2
			// system rows (6 elements) and 1 user-defined row, the user-defined row lands at
			// element 6, which is row 2.
			Array.Copy(systemPermissionData, outputData, systemPermissionData.Length);
			Array.Copy(userDefinedPermissionData, 0, outputData, systemPermissionData.Length, userDefinedPermissionData.Length);
			Array.Copy(extensionPermissionData, 0, outputData, systemPermissionData.Length + userDefinedPermissionData.Length, extensionPermissionData.Length);

			return outputData;
		}

		/// <summary>
		/// Joins the quoted role IDs with "|". For example, "A" and "B" become Quote("A") + "|" +
		/// Quote("B"). An empty array gives "", and a non-string element throws
		/// InvalidCastException in the foreach cast.
		/// </summary>
		private string GetRoleFilter(object[] roleIds)
		{
			var sb = new StringBuilder();

			foreach (string roleId in roleIds)
			{
				if (sb.Length > 0)
				{
					sb.Append("|");
				}

				sb.Append(roleId.Quote());
			}

			return sb.ToString();
		}

		/// <summary>
		/// Only rows with Object Type "0" and a nonzero Read Permission for the given roles are
		/// returned. Unlike the two tenant queries, this one goes through ExecuteAppAdoQuery.
		/// </summary>
		private object[,] ExecuteSystemPermissionQuery(string roleFilter)
		{
			var query = new QueryInfo(QueryTypes.ListWithLinks, "Permission") { RequireBinaryData = true };

			query.Fields.Add("Object ID");
			query.Fields.Add("Read Permission");
			query.Fields.Add("Security Filter");

			query.StringFilters.Add("Object Type", "0");
			query.StringFilters.Add("Read Permission", "<>0");
			query.StringFilters.Add("Role ID", roleFilter);

			return ExecuteAppAdoQuery(query) as object[,];
		}

		/// <summary>
		/// Returns an empty 0×3 array when any of the three tables is absent from the schema, so
		/// ExecutePermissionQueries can still concatenate.
		/// </summary>
		private object[,] ExecuteExtensionPermissionQuery(string roleFilter)
		{
			if (!SqlDataSource.Schema.Tables.Contains("Tenant Permission") ||
				!SqlDataSource.Schema.Tables.Contains("Nav App") ||
				!SqlDataSource.Schema.Tables.Contains("NAV App Tenant App"))
			{
				return new object[0, 3];
			}

			var query = new QueryInfo(QueryTypes.ListWithLinks, "Tenant Permission") { RequireBinaryData = true };

			query.Fields.Add("Object ID");
			query.Fields.Add("Read Permission");
			query.Fields.Add("Security Filter");

			query.StringFilters.Add("Object Type", "0");
			query.StringFilters.Add("Read Permission", "<>0");
			// Rows whose App ID differs from Guid.Empty belong here. Rows equal to it are read by
			// ExecuteUserDefinedPermissionQuery, so the two queries do not overlap.
			query.StringFilters.Add("App ID", String.Format("<>{0}", Guid.Empty));
			query.StringFilters.Add("Role ID", roleFilter);

			var tenantId = GetTenantId();
			if (String.IsNullOrEmpty(tenantId))
			{
				// Falls back to DefaultTenantId when GetTenantId returns null or empty.
				tenantId = DefaultTenantId;
			}

			// Keeps only permissions whose App ID matches a Nav App ID, and whose app's Package ID
			// appears in NAV App Tenant App for this tenant. The tenant filter sits on the nested
			// link.
			var linkFilter = new LinkFilterInfo { LinkTable = "Nav App" };
			linkFilter.Links.Add("ID", "App ID");
			query.LinkFilters.Add(linkFilter);

			var nestedLinkFilter = new LinkFilterInfo { LinkTable = "NAV App Tenant App" };
			nestedLinkFilter.Links.Add("App Package ID", "Package ID");
			nestedLinkFilter.StringFilters.Add("Tenant ID", tenantId);
			linkFilter.NestedLinks.Add(nestedLinkFilter);

			return ExecuteAdoQuery(query) as object[,];
		}

		/// <summary>
		/// Same shape as the extension query, but limited to App ID equal to Guid.Empty and without
		/// app or tenant links. It needs only the Tenant Permission table.
		/// </summary>
		private object[,] ExecuteUserDefinedPermissionQuery(string roleFilter)
		{
			if (!SqlDataSource.Schema.Tables.Contains("Tenant Permission"))
			{
				return new object[0, 3];
			}

			var query = new QueryInfo(QueryTypes.ListWithLinks, "Tenant Permission") { RequireBinaryData = true };

			query.Fields.Add("Object ID");
			query.Fields.Add("Read Permission");
			query.Fields.Add("Security Filter");

			query.StringFilters.Add("Object Type", "0");
			query.StringFilters.Add("Read Permission", "<>0");
			query.StringFilters.Add("App ID", String.Format("={0}", Guid.Empty));
			query.StringFilters.Add("Role ID", roleFilter);

			return ExecuteAdoQuery(query) as object[,];
		}

		private string GetNavPasswordHash(string password, Guid userSecurityId, bool useIncreasedIterations = false)
		{
			// passwords are stored by removing the user security ID (as a salt), hashing with 1 iteration, then adding 
			// the security ID as salt and running the remaining hashing operations 

			var userPasswordHash = GenerateSaltedPasswordHash(password, Guid.Empty, 1);

			// Chooses 100000 or 1000 iterations for the second pass. The first pass always runs
			// once with Guid.Empty as salt, and its Base64 output becomes the password input here.
			return useIncreasedIterations
				? GenerateSaltedPasswordHash(userPasswordHash, userSecurityId, 100000)
				: GenerateSaltedPasswordHash(userPasswordHash, userSecurityId, 1000);
		}

		private string GenerateSaltedPasswordHash(string passwordHash, Guid salt, int iterations)
		{
			var saltBytes = salt.ToByteArray();
			// Rfc2898DeriveBytes with default settings is PBKDF2. The output length equals the
			// salt length, and a Guid is 16 bytes, so the result is 16 bytes, which encodes to 24
			// Base64 characters.
			var hashBytes = new Rfc2898DeriveBytes(passwordHash, saltBytes, iterations).GetBytes(saltBytes.Length);
			return Convert.ToBase64String(hashBytes);
		}

		/// <summary>
		/// Returns the current Windows user's SID and, on request, each Active Directory group SID,
		/// joined with "|" for use as a filter value.
		/// </summary>
		private string GetUserSecurityIdFilter(bool isWindowsGroupLicenseType = false)
		{
			var impersonator = new WindowsUserImpersonator();

			// Impersonation is switched to the configured service-tier credentials only for the
			// WindowsCurrentUser role type while running in the service tier. Otherwise the
			// parameterless impersonator is used.
			if (NavInfo.UserRoleType.Value == NavSqlUserRoleType.WindowsCurrentUser &&
				Info.IsRunningInServiceTier)
			{
				impersonator = new WindowsUserImpersonator(Info.ImpersonationDomain, Info.ImpersonationUsername, Info.ImpersonationPassword);
			}

			using (impersonator)
			{
				using (impersonator.Impersonate())
				{
					var usersSid = new StringBuilder(WindowsIdentity.GetCurrent().User.ToString());

					if (isWindowsGroupLicenseType)
					{
						// A failed group lookup is logged, not rethrown, so the filter falls back
						// to the user SID alone.
						try
						{
							var groups = EnvironmentUtility.GetUserActiveDirectoryGroups();

							foreach (var @group in groups)
							{
								usersSid.Append("|");
								usersSid.Append(@group.Sid);
							}
						}
						catch(Exception ex)
						{
							TelrirexLogger.Instance.Log(ex);
						}
					}

					return usersSid.ToString();
				}
			}
		}

		/// <summary>
		/// Yes outranks Indirect, which outranks everything else. For example, Indirect with
		/// Undefined gives Indirect, and Yes with anything gives Yes.
		/// </summary>
		private NavTableDataReadPermission UnionPermissions(NavTableDataReadPermission permission1, NavTableDataReadPermission permission2)
		{
			if (permission1 == NavTableDataReadPermission.Yes || permission2 == NavTableDataReadPermission.Yes)
			{
				return NavTableDataReadPermission.Yes;
			}

			if (permission1 == NavTableDataReadPermission.Indirect || permission2 == NavTableDataReadPermission.Indirect)
			{
				return NavTableDataReadPermission.Indirect;
			}

			return NavTableDataReadPermission.Undefined;
		}

		private void LinkFilterLog(LinkFilterInfo linkFilter, int nestLevel)
		{
			// The indent grows with depth: level 0 has no prefix, and level 2 gives two spaces
			// followed by " +".
			var prefix = nestLevel > 0 ? new string(' ', nestLevel) + " +" : "";
			TelrirexLogger.Instance.Log(() => prefix + " LinkFilter[] LinkTable: " + linkFilter.LinkTable);
			TelrirexLogger.Instance.Log(() => prefix + "  #SpecialFilters: " + linkFilter.SpecialFilters.Count +
				", #StringFilters: " + linkFilter.StringFilters.Count);
			foreach (var field in linkFilter.Fields)
			{
				TelrirexLogger.Instance.Log(() => prefix + "  LinkFilter.Fields[] Name: " + field.Name + ", Type: " + field.Type);

				foreach (var filter in field.Filters)
				{
					TelrirexLogger.Instance.Log(() => prefix + "   LinkFilter.Fields.Filters[] Field: " + filter.Field + ", Value: " + filter.Value);
				}
			}
			foreach (var joinTable in linkFilter.JoinTables)
			{
				TelrirexLogger.Instance.Log(() => prefix + "  LinkFilter.JoinTables[] TableId: " + joinTable.TableId +
					", ForeignTableId: " + joinTable.ForeignTableId);
				foreach (var fieldLink in joinTable.FieldLinks)
				{
					TelrirexLogger.Instance.Log(() => prefix + "   LinkFilter.JoinTables.FieldLinks[] FieldId: " + fieldLink.FieldId +
						", ForeignFieldId: " + fieldLink.ForeignFieldId);
				}
			}
			foreach (var link in linkFilter.Links)
			{
				TelrirexLogger.Instance.Log(() => prefix + "  LinkFilter.Links[] Field: " + link.Field + ", Value: " + link.Value);
			}
			// Recurses into nested link filters one level deeper, so a child's lines are indented
			// beneath its parent.
			if (linkFilter.NestedLinks.Count > 0)
			{
				foreach (var link in linkFilter.NestedLinks)
				{
					LinkFilterLog(link, nestLevel + 1);
				}
			}
		}

		private void LogQueryInfo(string desc, QueryInfo query)
		{
			TelrirexLogger.Instance.Log(() => desc + ":");
			TelrirexLogger.Instance.Log(() => " Query type: " + query.QueryType + ", table: " + query.Table +
				", fields: " + query.Fields);
			foreach (var link in query.LinkFilters)
			{
				LinkFilterLog(link, 0);
			}
			foreach (var joinTable in query.JoinTables)
			{
				TelrirexLogger.Instance.Log(() => " JoinTables[] TableId: " + joinTable.TableId + ", ForeignTableId: " + joinTable.ForeignTableId);
				foreach (var fieldLink in joinTable.FieldLinks)
				{
					TelrirexLogger.Instance.Log(() => "  JoinTables.FieldLinks[] FieldId: " + fieldLink.FieldId + ", ForeignFieldId: " + fieldLink.ForeignFieldId);
				}
			}
		}

		/// <summary>
		/// On success, returns true with a ready adoQuery. On false, adoQuery stays null, but the
		/// other out values are still filled for the caller's alternative path.
		/// </summary>
		private bool TryGetAdoQuery(IQuery query, bool requireNumericField, out AdoTableInfo adoTable, out NavTableInfo navTable,
			out FilterSet filters, out List<NavFieldInfo> fields, out int limit, out QueryInfo adoQuery)
		{
			TelrirexLogger.Instance.Log(() => "(in) Query object: " + query.GetType());
			if (query.GetType() == typeof(QueryInfo))
			{
				LogQueryInfo("Query object (in)", (QueryInfo)query);
			}

			adoQuery = null;

			// An unknown or unmapped table fails here with InvalidTableException before any field
			// work starts.
			navTable = (NavTableInfo)NavSchema.Tables[query.Table];
			if (!TryGetAdoTable(navTable, out adoTable))
			{
				throw new InvalidTableException(query.Table);
			}
			// These query types need at least one field. CalculateSum later reads fields[0].
			if (query.QueryType == QueryTypes.CalculateSum || query.QueryType == QueryTypes.Index || query.QueryType == QueryTypes.SingleField)
			{
				if (query.Fields.Count == 0)
				{
					throw new InvalidFieldException(String.Empty);
				}
			}

			filters = CreateFilterSet(navTable, query);
			if (!query.CalculateFlowFields && filters.SortFields.Count > 0)
			{
				throw new InvalidOperationException("Queries that do not calculate FlowFields cannot have any sorts applied.");
			}
			// This mutates the caller's query. A ListWithLinks query with no fields gets lookup
			// fields added to query.Fields.
			if (query.QueryType == QueryTypes.ListWithLinks &&
				query.Fields.Count == 0)
			{
				AddLookupFields(navTable, query.Fields, query.OrderFields);
			}

			// Dimension fields used in sorts become link filters before fields are resolved.
			ConvertDimFields(navTable, filters.LinkFilters, filters.SortFields.Select(sortField => sortField.Field));

			if (query.QueryType == QueryTypes.FieldValues || query.QueryType == QueryTypes.IndexForward)
			{
				if (query.Fields.Count == 0 &&
					navTable.PrimaryKey != null)
				{
					// Without requested fields, the primary key fields are used. A table with no
					// primary key instead goes through FindFields like the other types.
					fields = navTable.PrimaryKey.Fields.ToList();
				}
				else
				{
					fields = FindFields(navTable, query.Fields, filters.LinkFilters, filters.FlowFields, query.FormulaFields, query.RequireBinaryData, requireNumericField);
					ConvertDimFields(navTable, filters.LinkFilters, fields);
				}
			}
			else
			{
				fields = FindFields(navTable, query.Fields, filters.LinkFilters, filters.FlowFields, query.FormulaFields, query.RequireBinaryData, requireNumericField);
				ConvertDimFields(navTable, filters.LinkFilters, fields);
			}

			limit = GetAdoLimit(query.Limit, query.ScanLimit);
			// A direct ADO query is built only when there are no calc filters and no CalcField,
			// FlowFilter or FormulaField among the fields. It also requires no filtered
			// FlowFields, no FlowField sum and no link-sum FlowFields; anything else returns
			// false.
			if (filters.CalcFilters.Count == 0 &&
				fields.All(f => f.Class != NavFieldClass.CalcField && f.Class != NavFieldClass.FlowFilter && f.Class != NavFieldClass.FormulaField) &&
				!ContainsFilteredFlowFields(fields, filters) &&
				!(query.QueryType == QueryTypes.CalculateSum && fields[0].Class == NavFieldClass.FlowField) &&   // sums of FlowFields require a special query
				!ContainsLinkSumFlowFields(filters.LinkFilters))
			{
				// With RequireBinaryData set, every field must be binary. The exception names the
				// first field, not necessarily the failing one.
				if (query.RequireBinaryData && fields.Exists(f => !Schema.FieldIsBinary(f)))
				{
					throw new BinaryFieldRequiredException(fields[0].Name);
				}

				adoQuery = CreateAdoQuery(GetAdoQueryType(query), navTable, adoTable, fields, filters,
					query.IncludeDuplicates, query.RequireBinaryData, query.ApplyDefaultSort, limit, query.QueryType);
				if (adoQuery != null)
				{
					if (query.QueryType == QueryTypes.Index)
					{
						adoQuery.RecordNumber = query.RecordNumber;
					}
					if (query.QueryType == QueryTypes.FieldValues)
					{
						if (navTable.PrimaryKey != null)
						{
							// Default sort stays on only if every primary key field is among the
							// selected fields. FieldValues queries also always keep duplicates.
							adoQuery.ApplyDefaultSort = navTable.PrimaryKey.Fields.All(fields.Contains);
						}
						adoQuery.IncludeDuplicates = true;
					}
				}

				if (query.QueryType == QueryTypes.CalculateSum)
				{
					UpdateSumIndexQuery(adoQuery, adoTable, navTable, filters.StringFilters, fields);
				}

				UpdateLinkFieldSumIndexQuery(adoQuery);

				// This has to go after all calcs which combine sums
				adoQuery = ConvertSingleLinkSumToSumQuery(adoQuery);

				// Any RecordID field forces binary data on the final query, after the sum
				// conversions have run.
				if (fields.Any(f => f.Type == NavFieldType.RecordID))
				{
					adoQuery.RequireBinaryData = true;
				}

				LogQueryInfo("(out) ADO QueryInfo", adoQuery);
				return true;
			}
			TelrirexLogger.Instance.Log(() => "Failed to generate ADO query");
			return false;
		}

		/// <summary>
		/// Zero means no limit. If exactly one value is zero, the other wins through Max. Otherwise
		/// the smaller wins: (0, 500) gives 500, (100, 500) gives 100, and (0, 0) gives 0.
		/// </summary>
		private int GetAdoLimit(int limit, int scanLimit)
		{
			return (limit == 0) ^ (scanLimit == 0) ? Math.Max(limit, scanLimit) : Math.Min(limit, scanLimit);
		}

		/// <summary>
		/// CalcFields are split into their component fields so that dimensions inside a calculation
		/// also get link filters.
		/// </summary>
		private void ConvertDimFields(NavTableInfo navTable, List<NavLinkFilter> linkFilters, IEnumerable<NavFieldInfo> fields)
		{
			foreach (var field in fields)
			{
				if (field.Class == NavFieldClass.CalcField)
				{
					var parsedFields = ParseCalcField(navTable, field.Name);
					foreach (var dimField in parsedFields)
					{
						ConvertDimField(navTable, linkFilters, dimField);
					}
				}
				else
				{
					ConvertDimField(navTable, linkFilters, field);
				}
			}
		}

		private void ConvertDimField(NavTableInfo navTable, List<NavLinkFilter> linkFilters, NavFieldInfo field)
		{
			if (field.Class == NavFieldClass.Dimension)
			{
				var linkFilter = ConvertDimField(navTable, field.Name, field.Name);
				// The list's Contains check keeps a dimension that appears several times from
				// adding duplicate link filters.
				if (!linkFilters.Contains(linkFilter))
				{
					linkFilters.Add(linkFilter);
				}
			}
		}

		private QueryTypes GetAdoQueryType(IQuery query)
		{
			if (query.QueryType == QueryTypes.List)
			{
				if (query.Fields.Count > 1)
				{
					// Forces all the requested fields to be selected. Probably a limitation of ADO.
					return QueryTypes.ListWithLinks;
				}
				if (query.Fields.Count <= 0)
				{
					return QueryTypes.ListNavigate;
				}
				return QueryTypes.SingleField;
			}
			if (query.QueryType == QueryTypes.IndexForward || query.QueryType == QueryTypes.FieldValues)
			{
				// Skips the data scan.  Might be faster, especially for (isam scan) tables.
				return QueryTypes.ListWithLinks;
			}
			return query.QueryType;
		}

		private QueryInfo CreateAdoQuery(QueryTypes queryType, NavTableInfo navTable, AdoTableInfo adoTable,
			List<NavFieldInfo> fields, FilterSet filters, bool includeDuplicates, bool requireBinary, bool applyDefaultSort = true, int limit = 0, QueryTypes? originalQueryType = null)
		{
			var query = new QueryInfo(queryType, adoTable.Name) { IncludeDuplicates = includeDuplicates, RequireBinaryData = requireBinary, ApplyDefaultSort = applyDefaultSort, Limit = limit };

			// The combined FlowFilter set is taken before AddSecurityFilters runs. Every
			// conversion below then reads the filter lists after that call.
			var linkFlowFilters = GetCombinedFilters(filters.StringFilters, filters.ArrayFilters, NavFieldClass.FlowFilter);
			AddSecurityFilters(filters.StringFilters, filters.ArrayFilters, navTable.SecurityFilters);

			ConvertToAdoFields(navTable, fields, filters.StringFilters, filters.ArrayFilters,
				filters.LinkFilters, query.Fields, query.LinkFilters, originalQueryType, query.JoinTables);
			ConvertToAdoSortFields(navTable, filters.SortFields, filters.StringFilters, filters.ArrayFilters, query.SortFields, query.LinkFilters, query.JoinTables);
			ConvertToAdoStringFilters(filters.StringFilters, query.StringFilters, navTable, query.JoinTables);
			ConvertToAdoStringFilters(filters.ArrayFilters, query.StringFilters, navTable, query.JoinTables);
			ConvertToAdoLinkFilters(navTable, filters.LinkFilters, linkFlowFilters, query.LinkFilters, query.JoinTables);
			ConvertToAdoFlowFieldFilters(navTable, filters.StringFilters, filters.ArrayFilters, query.LinkFilters, query.JoinTables);
			return query;
		}

		/// <summary>
		/// Converts field names and adds string filters to the ADO QueryInfo object.
		/// </summary>
		private void ConvertToAdoStringFilters(IList<NavFilterInfo<string>> navFilters, StringFilterCollection adoFilters,
			NavTableInfo table, TableJoinCollection tableJoins)
		{
			ParseFilters(navFilters.AsEnumerable(), null, null, false, false);
			foreach (NavFilterInfo<string> filter in navFilters)
			{
				string fieldName = ConvertName(filter.Field.Name);

				// A field from a different app than the table is filtered through a join to that
				// app's table, under its app-specific column name.
				if (filter.Field.IsExtensionField && filter.Field.SourceAppId != table.SourceAppId)
				{
					AddTableJoin(table, filter.Field, tableJoins);
					fieldName = ConvertAdoFieldName(filter.Field.Name, filter.Field.SourceAppId);
				}

				// Empty values and FlowField or FlowFilter fields are skipped here. Time fields
				// are flagged so the value is treated as a time filter.
				if (!String.IsNullOrEmpty(filter.Value) &&
					filter.Field.Class != NavFieldClass.FlowField &&
					filter.Field.Class != NavFieldClass.FlowFilter)
				{
					StringFilterPair adoFilter =
						new StringFilterPair(fieldName, filter.Value, false, false, false)
						{
							IsTimeFilter = (filter.Field.Type == NavFieldType.Time)
						};
					adoFilters.Add(adoFilter);
				}
			}

		}

		/// <summary>
		/// Returns the new join, or null when the field needs none, a table lookup fails, or an
		/// identical table pair is already joined.
		/// </summary>
		private TableJoin AddTableJoin(NavTableInfo table, NavFieldInfo field, TableJoinCollection tableJoins)
		{
			if (field.IsExtensionField && field.SourceAppId != table.SourceAppId)
			{
				AdoTableInfo adoTable;
				if (TryGetAdoTable(table, out adoTable))
				{
					string adoTableName = ConvertName(adoTable.Name);

					var isAppDatabase = table.IsAppDatabaseTable;
					AdoTableInfo adoJoinTable;
					if (TryGetAdoTable(table.Name, table.IsDataPerCompany, table.SourceAppId, ref isAppDatabase, out adoJoinTable, false, field.SourceAppId))
					{
						string adoJoinTableName = ConvertName(adoJoinTable.Name);
						if (!tableJoins.Any(tj => tj.TableId == adoTableName && tj.ForeignTableId == adoJoinTableName))
						{
							TableJoin tableJoin = new TableJoin(adoTableName, adoJoinTableName);
							// The base and extension tables are linked on each primary key column,
							// with the same converted name used on both sides.
							foreach (string fieldName in adoTable.PrimaryKey)
							{
								string adoListFieldName = ConvertName(fieldName);
								tableJoin.FieldLinks.Add(new FieldLink(adoListFieldName, adoListFieldName));
							}
							tableJoins.Add(tableJoin);
							return tableJoin;
						}
					}
				}
			}
			return null;
		}
		#endregion
	}
}
