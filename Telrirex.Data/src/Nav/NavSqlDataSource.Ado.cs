using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GartaDex;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;

namespace Telrirex.Data.Nav
{
    /// <summary>
    /// Runs the ADO queries of the NAV SQL source on its SQL Server connections, reads the object
    /// metadata of the database, and answers the queries that need a record set.
    /// </summary>
    internal partial class NavSqlDataSource : NavRtcDataSourceBase
    {
        private const int TableObjectType = 1;
        private const int TableExtensionObjectType = 15;
        private const string XmlTargetObjectIdAttribute = "TargetObjectId";

        #region ADO queries

        /// <summary>
        /// Runs the query on the tenant (company) database, or on the virtual table store.
        /// </summary>
        private object ExecuteAdoQuery(QueryInfo query, bool isVirtual = false, bool excludeNulls = true)
        {
            if (isVirtual)
            {
                return ExecuteAdoQuery(VirtualDataSource, null, query, excludeNulls);
            }

            return ExecuteAdoQuery(SqlDataSource, Impersonator, query, excludeNulls);
        }

        /// <summary>
        /// Runs the query on the application database, which holds the tables that are not per
        /// company (the same database unless the source is multitenant).
        /// </summary>
        private object ExecuteAppAdoQuery(QueryInfo query, bool isVirtual = false, bool excludeNulls = true)
        {
            if (isVirtual)
            {
                return ExecuteAdoQuery(VirtualDataSource, null, query, excludeNulls);
            }

            return ExecuteAdoQuery(SqlAppDataSource, AppImpersonator, query, excludeNulls);
        }

        /// <summary>
        /// One result per query, in the order of the queries, all from the tenant database.
        /// </summary>
        private object[] ExecuteAdoQueries(List<QueryInfo> adoQueries)
        {
            return adoQueries.Select(adoQuery => ExecuteAdoQuery(adoQuery)).ToArray();
        }

        /// <summary>
        /// The NAV query types are answered by the ADO query of the matching shape: a count, a
        /// sum, one value, a list of values (one field) or rows of values (object[,]). With
        /// excludeNulls, null values and rows holding only nulls are left out.
        /// </summary>
        private object ExecuteAdoQuery(AdoDataSource dataSource, WindowsUserImpersonator impersonator, QueryInfo query, bool excludeNulls)
        {
            var adoQuery = (QueryInfo)query.Clone();
            adoQuery.QueryType = GetAdoLayerQueryType(query);
            if (adoQuery.QueryType == QueryTypes.Sum)
            {
                adoQuery.Limit = 0;
            }
            if (query.QueryType == QueryTypes.LastRecord)
            {
                adoQuery.RecordNumber = -1;
            }

            object result;
            using (impersonator?.Impersonate())
            {
                result = dataSource.ExecuteQuery(adoQuery);
            }

            if (excludeNulls && result is object[] values)
            {
                return values.Where(value => value != null && !(value is DBNull)).ToArray();
            }
            if (excludeNulls && result is object[,] rows)
            {
                var keptRows = new List<object[]>();
                for (int row = 0; row < rows.GetLength(0); row++)
                {
                    var record = new object[rows.GetLength(1)];
                    for (int column = 0; column < record.Length; column++)
                    {
                        record[column] = rows[row, column];
                    }
                    if (record.Length == 0 || record.Any(value => value != null && !(value is DBNull)))
                    {
                        keptRows.Add(record);
                    }
                }
                return keptRows.Count == rows.GetLength(0) ? rows : LookupToArray(keptRows, rows.GetLength(1));
            }

            return result;
        }

        private static QueryTypes GetAdoLayerQueryType(QueryInfo query)
        {
            switch (query.QueryType)
            {
                case QueryTypes.Count:
                case QueryTypes.Aggregate:
                case QueryTypes.RecordCount:
                case QueryTypes.KeyCount:
                    return QueryTypes.Count;
                case QueryTypes.Sum:
                case QueryTypes.CalculateSum:
                    return QueryTypes.Sum;
                case QueryTypes.Value:
                case QueryTypes.Index:
                case QueryTypes.Field:
                case QueryTypes.PropertyOfRecord:
                case QueryTypes.SingleValue:
                case QueryTypes.First:
                case QueryTypes.LastRecord:
                    return QueryTypes.Value;
                case QueryTypes.Values:
                case QueryTypes.SingleField:
                case QueryTypes.Rows:
                case QueryTypes.ValuesInField:
                case QueryTypes.SelectUnique:
                    return QueryTypes.Values;
                case QueryTypes.Table:
                    return query.Fields.Count == 1 ? QueryTypes.Values : QueryTypes.Lookup;
                default:
                    return QueryTypes.Lookup;
            }
        }

        /// <summary>
        /// A field named twice is selected once; its column is repeated so the result has one
        /// column per field again.
        /// </summary>
        private object[,] GetResultsWithDuplicateFields(object[,] results, List<NavFieldInfo> fields)
        {
            if (results == null)
            {
                return new object[0, fields.Count];
            }

            var distinctFields = fields.Distinct().ToList();
            if (distinctFields.Count == fields.Count || distinctFields.Count != results.GetLength(1))
            {
                return results;
            }

            var expanded = new object[results.GetLength(0), fields.Count];
            for (int row = 0; row < results.GetLength(0); row++)
            {
                for (int column = 0; column < fields.Count; column++)
                {
                    expanded[row, column] = results[row, distinctFields.IndexOf(fields[column])];
                }
            }

            return expanded;
        }

        private string[] ExecuteCompaniesQuery()
        {
            var query = new QueryInfo(QueryTypes.Table, "Company", XmlNameAttribute);
            var companies = ExecuteAdoQuery(query, false) as object[] ?? new object[0];
            return Array.ConvertAll(companies, company => Convert.ToString(company));
        }

        /// <summary>
        /// The content of the first media of the media set, or null when the set has none.
        /// </summary>
        private object QueryMediaSet(string mediaSetId, bool isDataPerCompany)
        {
            if (string.IsNullOrEmpty(mediaSetId))
            {
                return null;
            }

            var mediaSetQuery = new QueryInfo(QueryTypes.Table, "Tenant Media Set", "Media ID");
            mediaSetQuery.StringFilters.Add("ID", mediaSetId.Quote('\''));
            if (isDataPerCompany)
            {
                mediaSetQuery.StringFilters.Add("Company Name", CurrentCompany.Quote('\''));
            }

            var mediaIds = ExecuteAdoQuery(mediaSetQuery, false) as object[];
            if (mediaIds == null || mediaIds.Length == 0)
            {
                return null;
            }

            var mediaQuery = new QueryInfo(QueryTypes.Value, "Tenant Media", "Content") { RequireBinaryData = true };
            mediaQuery.StringFilters.Add("ID", Convert.ToString(mediaIds[0]).Quote('\''));
            var content = ExecuteAdoQuery(mediaQuery, false);
            return content is byte[] bytes && bytes.Length > 0 ? bytes : null;
        }

        #endregion

        #region Record set queries

        private object[] QueryRecords(AdoTableInfo adoTable, NavTableInfo navTable, List<NavFieldInfo> navFields, NavDataSource.FilterSet filterSet,
            bool applyDefaultSort, int limit, bool isAppDatabaseQuery)
        {
            // A key read twice is returned once.
            var keys = new HashSet<string>();
            return GetRecordSet<object>(QueryTypes.RecordSet, navTable, adoTable, navFields, filterSet, isAppDatabaseQuery,
                (List<object> record, IList<object> result, bool canUniquify, out object processedRecord) =>
                {
                    processedRecord = BuildRecordKey(navTable, navFields, ParseRecordFields(navFields, record, true)).ToString();
                    return !canUniquify || keys.Add((string)processedRecord);
                }, null, limit, applyDefaultSort: applyDefaultSort).ToArray();
        }

        /// <summary>
        /// The first field of the record at recordNumber (1 is the first, negative numbers count from
        /// the end), or an empty string when there is no such record.
        /// </summary>
        private object QueryValue(AdoTableInfo adoTable, NavTableInfo navTable, List<NavFieldInfo> navFields, NavDataSource.FilterSet filterSet,
            int recordNumber, bool requireBinary, bool isAppDatabaseQuery)
        {
            var values = GetRecordSet<object>(QueryTypes.RecordSet, navTable, adoTable, navFields, filterSet, isAppDatabaseQuery,
                (List<object> record, IList<object> result, bool canUniquify, out object processedRecord) =>
                {
                    processedRecord = record[0];
                    return true;
                }, null, Math.Max(recordNumber, 0), requireBinary: requireBinary, applyDefaultSort: true);

            var index = ValueCollection.UpdateIndex(recordNumber, values.Count);
            return index >= 0 ? ParseFieldValue(navFields[0], values[index]) : string.Empty;
        }

        private object QueryRecord(AdoTableInfo adoTable, NavTableInfo navTable, List<NavFieldInfo> navFields, NavDataSource.FilterSet filterSet,
            int recordNumber, bool isAppDatabaseQuery)
        {
            var records = GetRecordSet<List<object>>(QueryTypes.RecordSet, navTable, adoTable, navFields, filterSet, isAppDatabaseQuery,
                (List<object> record, IList<List<object>> result, bool canUniquify, out List<object> processedRecord) =>
                {
                    processedRecord = ParseRecordFields(navFields, record, true);
                    return true;
                }, null, Math.Max(recordNumber, 0), applyDefaultSort: true);

            var index = ValueCollection.UpdateIndex(recordNumber, records.Count);
            return index >= 0 ? BuildRecordKey(navTable, navFields, records[index]).ToString() : string.Empty;
        }

        private object[,] QueryLookup(AdoTableInfo adoTable, NavTableInfo navTable, List<NavFieldInfo> navFields, NavDataSource.FilterSet filterSet,
            bool isAppDatabaseQuery, bool applyDefaultSort, bool includeDuplicates, int limit, Action<IList<object[]>, bool> notifyDelegate)
        {
            // Without duplicates, a row equal to an earlier one is left out.
            var rows = new HashSet<string>();
            var results = GetRecordSet<object[]>(QueryTypes.RecordSet, navTable, adoTable, navFields, filterSet, isAppDatabaseQuery,
                (List<object> record, IList<object[]> result, bool canUniquify, out object[] processedRecord) =>
                {
                    processedRecord = ParseRecordFields(navFields, record, false).ToArray();
                    return includeDuplicates || !canUniquify || rows.Add(string.Join("\u0001", processedRecord.Select(Convert.ToString)));
                }, notifyDelegate, limit, includeDuplicates, applyDefaultSort: applyDefaultSort);

            return LookupToArray(results, navFields.Count);
        }

        /// <summary>
        /// The values of the requested fields (the record may hold sort and filter fields after
        /// them), each parsed from its database form.
        /// </summary>
        private List<object> ParseRecordFields(List<NavFieldInfo> fields, List<object> record, bool prependClosingDatePrefix)
        {
            var values = new List<object>();
            for (int i = 0; i < fields.Count && i < record.Count; i++)
            {
                values.Add(ParseFieldValue(fields[i], record[i], prependClosingDatePrefix));
            }

            return values;
        }

        #endregion

        #region Object metadata

        /// <summary>
        /// The metadata elements of all tables. They are read once from the Object Metadata table
        /// (tables and enums), the metadata stored with the program for system tables the database
        /// does not describe, and the metadata of the installed extensions.
        /// </summary>
        private IEnumerable<XElement> GetTableElements()
        {
            LoadMetadataSemaphore.Wait();
            try
            {
                if (TableMetadataElements.IsEmpty)
                {
                    LoadObjectMetadata();
                }

                return TableMetadataElements.OrderBy(pair => pair.Key).Select(pair => pair.Value).ToList();
            }
            finally
            {
                LoadMetadataSemaphore.Release();
            }
        }

        private void LoadObjectMetadata()
        {
            var query = new QueryInfo(QueryTypes.Table, "Object Metadata") { RequireBinaryData = true };
            query.Fields.Add("Object Type");
            query.Fields.Add("Object ID");
            query.Fields.Add("Metadata");
            query.StringFilters.Add("Object Type", $"{TableObjectType}|{BaseEnumObjectType}");

            var rows = ExecuteAppAdoQuery(query, excludeNulls: false) as object[,] ?? new object[0, 3];
            for (int row = 0; row < rows.GetLength(0); row++)
            {
                var objectType = Convert.ToInt32(rows[row, 0]);
                var objectId = Convert.ToInt32(rows[row, 1]);
                if (TryReadMetadata(rows[row, 2] as byte[], out var element))
                {
                    var elements = objectType == BaseEnumObjectType ? EnumMetadataElements : TableMetadataElements;
                    elements.TryAdd(objectId, element);
                }
            }

            var storedMetadata = CachedStoredObjectMetadata;
            for (int row = 0; row < storedMetadata.GetLength(0); row++)
            {
                var tableId = (int)storedMetadata[row, 0];
                if (!TableMetadataElements.ContainsKey(tableId) && TryReadMetadata(storedMetadata[row, 1] as byte[], out var element))
                {
                    TableMetadataElements.TryAdd(tableId, element);
                }
            }

            LoadExtensionObjectMetadata();
        }

        /// <summary>
        /// Tables added by an extension are marked with AddedByExtension and the app id; fields of a
        /// table extension are added to the table it extends, each with the app id. The rows come
        /// sorted so that the first row of an object is the one to use.
        /// </summary>
        private void LoadExtensionObjectMetadata()
        {
            var rows = GetExtensionObjectMetadata();
            var columnCount = rows.GetLength(1);
            var loaded = new HashSet<Tuple<int, int, string>>();
            for (int row = 0; row < rows.GetLength(0); row++)
            {
                var objectId = Convert.ToInt32(rows[row, 0]);
                var objectType = Convert.ToInt32(rows[row, columnCount - 2]);
                var appId = Convert.ToString(rows[row, columnCount - 1]);
                if (!loaded.Add(Tuple.Create(objectType, objectId, appId)) || !TryReadMetadata(rows[row, 1] as byte[], out var element))
                {
                    continue;
                }

                if (objectType == TableObjectType)
                {
                    element.SetAttributeValue(XmlAddedByExtension, TrueString);
                    element.SetAttributeValue(XmlSourceAppIdAttribute, appId);
                    TableMetadataElements.TryAdd(objectId, element);
                }
                else if (objectType == TableExtensionObjectType
                    && int.TryParse((string)element.Attribute(XmlTargetObjectIdAttribute), out var tableId)
                    && TableMetadataElements.TryGetValue(tableId, out var tableElement))
                {
                    var fieldsElement = tableElement.Element(MetadataNamespace + XmlFieldsElement);
                    foreach (var fieldElement in element.Descendants(MetadataNamespace + "Field"))
                    {
                        var field = new XElement(fieldElement);
                        field.SetAttributeValue(XmlSourceAppIdAttribute, appId);
                        fieldsElement?.Add(field);
                    }
                }
            }
        }

        /// <summary>
        /// Metadata is stored compressed (a four-byte header before a deflate stream) or as plain
        /// XML.
        /// </summary>
        private bool TryReadMetadata(byte[] metadata, out XElement element)
        {
            element = null;
            if (metadata == null || metadata.Length == 0)
            {
                return false;
            }

            var xml = metadata;
            if (metadata.Length > BlobMagic.Length && metadata.Take(BlobMagic.Length).SequenceEqual(BlobMagic)
                && !TryDecompressBlobField(metadata, out xml))
            {
                return false;
            }

            try
            {
                using (var stream = new MemoryStream(xml))
                {
                    element = XElement.Load(stream);
                }

                return true;
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);
                return false;
            }
        }

        #endregion
    }
}
