/*
 * Builds friendly-name maps for tables and fields by pairing the SQL schema of the connection with
 * REST metadata served from Info.Dynamics365FandSCUrl. GetFriendlyTableMap lists tables through
 * ADO, strips a Staging suffix with RemovePostfix, and looks each name up among DataEntities,
 * first by PublicEntityName and then by PublicCollectionName. It then resolves each entity's label
 * in the language given by FriendlyGroupName. GetFriendlyFieldMap reads the properties of one
 * PublicEntities entry and resolves their labels the same way. Open does not open a SQL
 * connection; it publishes a sign-in notification and marks the source open.
 */
using Telrirex.Data.Ado;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.SynapseWithFandSC;
using GartaDex;
using Microsoft.Data.SqlClient;
using RestSharp;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Telrirex.Data.Shared;

namespace Telrirex.Data.SynapseWithFandSC
{
    internal class SynapseWithFandSCDataSource :  SqlDataSource
    {
        /// <summary>
        /// Narrows base.Info to the info type that both constructors pass to the base class.
        /// </summary>
        private SynapseWithFandSCDataSourceInfo Info => (SynapseWithFandSCDataSourceInfo)base.Info;
        /// <summary>
        /// Builds the default schema from the info's CaseSensitiveSchema and UseNoLockHint
        /// settings.
        /// </summary>
        public SynapseWithFandSCDataSource(SynapseWithFandSCDataSourceInfo info)
            : this(info, new SqlDataSourceSchema(info.CaseSensitiveSchema, info.UseNoLockHint))
        {
        }
        /// <summary>
        /// Lets a caller supply its own schema object in place of the default.
        /// </summary>
        protected SynapseWithFandSCDataSource(SynapseWithFandSCDataSourceInfo info, SqlDataSourceSchema schema)
            : base(info, schema)
        {
        }

        /// <summary>
        /// Returns rows of RowNo (a running counter starting at 1), EntityName, TPN and TFN. When
        /// FriendlyNames is false, the table keeps its columns but has no rows.
        /// </summary>
        protected override DataView GetFriendlyTableMap()
        {
            try
            {
                var rowNo = 0;
                var tableEntities = new DataTable("Entities")
                {
                    Columns =
                {
                    new DataColumn("RowNo"),
                    new DataColumn("EntityName"),
                    new DataColumn("TPN"),
                    new DataColumn("TFN")
                }
                };
                if((bool)Info.FriendlyNames)
                {
                    // The SQL connection only lists the schema and is disposed after every table
                    // has been processed.
                    using(var connection = (SqlConnection)CreateConnection())
                    {
                        connection.Open();
                        foreach (var table in connection.GetSchema(SqlClientMetaDataCollectionNames.Tables).Rows.Cast<DataRow>())
                        {
                            var tableName = table[TableNameColumn] as string;
                            var btableView = (table[TableTypeColumn] as string) == "VIEW";
                            if(!ShouldLoadTable(tableName, btableView))
                                continue;
                    
                            // Metadata lookups use the name without its suffix, so
                            // "CustomersStaging" is searched as "Customers".
                            tableName = RemovePostfix(tableName, out _);

                            // A new client is made for each table. ThrowOnAnyError makes failed
                            // requests throw, and only DbException is caught below, so a REST
                            // failure outside the inner try ends the whole call.
                            var client = new RestClient(Info.Dynamics365FandSCUrl + "/metadata/{segment}")
                            { ThrowOnAnyError = true };
                            IRestRequest request = new RestRequest(Method.GET);
                            request.AddHeader("content-type", "application/json");
                            request.AddHeader("authorization", "Bearer " + Info.AccessToken);
                            request.AddUrlSegment("segment", "DataEntities");
                            // OData contains matches substrings, so one table name can return
                            // several entities, and each one with a label adds its own row.
                            request.AddQueryParameter("$filter", "contains(PublicEntityName,'" + tableName + "')");
                            var response = client.Execute<DataEntitieResponse>(request);                            

                            JetLogger.Instance.Log(() => "Loading table " + tableName + ", executed client in url endpoint: " + client.BuildUri(request).AbsoluteUri);

                            // No entity matched on PublicEntityName, so the same lookup is retried
                            // against PublicCollectionName.
                            if (response.Data.Value == null || response.Data.Value.Count <= 0)
                            {
                                request = new RestRequest(Method.GET);
                                request.AddHeader("content-type", "application/json");
                                request.AddHeader("authorization", "Bearer " + Info.AccessToken);
                                request.AddUrlSegment("segment", "DataEntities");
                                request.AddQueryParameter("$filter", "contains(PublicCollectionName,'" + tableName + "')");
                                response = client.Execute<DataEntitieResponse>(request);

                                JetLogger.Instance.Log(() => "Did not get response data, executed client in url endpoint: " + client.BuildUri(request).AbsoluteUri);
                            }

                            // With still no match, the table is kept under its stripped name in
                            // all three name columns.
                            if (response.Data.Value == null || response.Data.Value.Count <= 0)
                            {
                                rowNo++;
                                tableEntities.Rows.Add(rowNo, tableName, tableName, tableName);
                            }
                            else
                            {                                
                                foreach (var entity in response.Data.Value)
                                {
                                    // Entities with a blank LabelId add no row at all.
                                    if (!string.IsNullOrWhiteSpace(entity.LabelId))
                                    {
                                        try
                                        {
                                            request = new RestRequest(Method.GET);
                                            request.AddHeader("content-type", "application/json");
                                            request.AddHeader("authorization", "Bearer " + Info.AccessToken);
                                            request.AddUrlSegment("segment", "Labels(Id='" + entity.LabelId + "',Language='" + Info.FriendlyGroupName.Value + "')");
                                            var labelResponse = client.Execute<LabelResponse>(request);
                                            JetLogger.Instance.Log(() => "Executed client for entity " + entity.Name + " in url endpoint: " + client.BuildUri(request).AbsoluteUri);
                                            // On a non-OK status the raw LabelId is written into
                                            // the response, so TFN shows the label id in place of
                                            // the text.
                                            if(labelResponse.StatusCode != System.Net.HttpStatusCode.OK)
                                            {
                                                labelResponse.Data.Value = entity.LabelId;
                                            }
                                            rowNo++;
                                            tableEntities.Rows.Add(rowNo, entity.Name, entity.PublicEntityName, labelResponse.Data.Value);
                                        }
                                        catch(Exception ex)
                                        {
                                            rowNo++;
                                            tableEntities.Rows.Add(rowNo, entity.Name, entity.PublicEntityName, ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return new DataView(tableEntities);
            }
            catch (DbException)
            {
                // A database error while reading the schema yields an empty view with no columns.
                return new DataView();
            }
        }
        
        /// <summary>
        /// Returns rows of FPN, LabelId and FFN for one entity. tableName goes straight into the
        /// PublicEntities('…') key, so it must be a public entity name such as a TPN value.
        /// </summary>
        protected override DataView GetFriendlyFieldMap(string tableName)
        {
            try
            {               
                var tableEntities = new DataTable("Entities")
                {
                    Columns =
                    {
                        "FPN",
                        new DataColumn("LabelId"),
                        "FFN"
                    }
                };

                if ((bool)Info.FriendlyNames && !string.IsNullOrWhiteSpace(tableName))
                {
                    var client = new RestClient(Info.Dynamics365FandSCUrl + "/metadata/{segment}")
                    { ThrowOnAnyError = true };
                    IRestRequest request = new RestRequest(Method.GET);
                    request.AddHeader("content-type", "application/json");
                    request.AddHeader("authorization", "Bearer " + Info.AccessToken);
                    request.AddUrlSegment("segment", "PublicEntities('" + tableName + "')");                    
                    var response = client.Execute<PublicEntitiesResponse>(request);
                    JetLogger.Instance.Log(() => "Executed client for table " + tableName + " in url endpoint: " + client.BuildUri(request).AbsoluteUri);

                    // An entity with no properties yields the empty table with its three columns.
                    if (response.Data.Properties == null)
                    {
                        return new DataView(tableEntities);
                    }

                    foreach (var field in response.Data.Properties)
                    {
                        try
                        {
                            // Only label ids starting with "@" are looked up, and the response
                            // status is not checked here. Other fields use their upper-cased name
                            // as FFN, so "CustName" becomes "CUSTNAME".
                            if (!string.IsNullOrWhiteSpace(field.LabelId?.ToString()) && field.LabelId.ToString().StartsWith("@"))
                            {
                                request = new RestRequest(Method.GET);
                                request.AddHeader("content-type", "application/json");
                                request.AddHeader("authorization", "Bearer " + Info.AccessToken);
                                request.AddUrlSegment("segment", "Labels(Id='" + field.LabelId + "',Language='" + Info.FriendlyGroupName.Value + "')");
                                var labelResponse = client.Execute<LabelResponse>(request);
                                JetLogger.Instance.Log(() => "Executed client for field: " + field.Name + " in url endpoint: " + client.BuildUri(request).AbsoluteUri);
                                tableEntities.Rows.Add(field.Name, field.LabelId, labelResponse.Data.Value);
                            }
                            else
                            {
                                tableEntities.Rows.Add(field.Name, field.LabelId, field.Name.ToUpper());
                            }
                        }
                        catch(Exception ex)
                        {
                            // A failed lookup stores the exception message as FFN for that field.
                            tableEntities.Rows.Add(field.Name, field.LabelId, ex.Message);
                        }
                    }
                }

                // Groups by FFN and keeps only groups of one. A friendly name shared by two fields
                // drops both rows: two fields labelled "Name" both disappear, which also keeps FFN
                // usable as a key.
                var uniqueRows = tableEntities.AsEnumerable()
                    .GroupBy(x => x.Field<string>("FFN"))
                    .Where(g => g.Count() == 1)
                    .Select(s => s.First()).ToList();
                // CopyToDataTable throws on an empty sequence, so an empty Clone with the same
                // columns stands in when no row is unique.
                return new DataView(uniqueRows.Count > 0 ? uniqueRows.CopyToDataTable() : tableEntities.Clone());
            }
            catch (DbException)
            {
                return new DataView();
            }
        }

        /// <summary>
        /// Splits a trailing, case-insensitive "Staging" and any whitespace before it from the
        /// name. "Orders Staging" returns "Orders" with postfix " Staging". A name without the
        /// suffix is returned unchanged with an empty postfix.
        /// </summary>
        protected override string RemovePostfix(string tableName, out string postfix)
        {
            if (tableName == null)
                throw new ArgumentNullException();

            postfix = string.Empty;

            // The pattern literally reads "Stagin" followed by any number of "g", so
            // "OrdersStagin" is also split.
            var match = new Regex("^(?<name>.+)(?<postfix>(?i)[\\s]*Staging*)$").Match(tableName);
            if (match.Success)
            {
                postfix = match.Groups["postfix"].Value;
                return match.Groups["name"].Value;
            }            

            return tableName;
        }


        /// <summary>
        /// Token validation runs only when moving from Closed, so repeated Open calls do nothing.
        /// No SQL connection is opened here.
        /// </summary>
        public override void Open()
        {
            if (Disposed)
                throw new ObjectDisposedException(nameof(SynapseWithFandSCDataSource));

            if (State == DataSourceState.Closed)
            {
                ValidateOAuthToken();
                State = DataSourceState.Open;
            }
        }
        /// <summary>
        /// Only resets the state; nothing is disposed, and the next Open validates the token again.
        /// </summary>
        public override void Close()
        {
            State = DataSourceState.Closed;
        }

        /// <summary>
        /// Only sources whose type is SynapseWithFandSC publish the sign-in notification, carrying
        /// this Info to its handlers.
        /// </summary>
        private void ValidateOAuthToken()
        {
            if (Info.Type != DataSourceType.SynapseWithFandSC) return;
            Mediator.Instance.NotifyAction(MediatorNotifications.SynapseWithFandSCSignIn, Info);
        }
    }
}
