/*
 * Turns connection records from an Angles service into NavWebServiceDataSourceInfo objects and
 * implements the data source settings serializer on top of them. The JSON model classes describe a
 * connection with a list of key/value parameters and a list of extended properties. AnglesHelper
 * looks values up by key, ignoring case, and builds a data source, using defaults for missing
 * keys. The serializer creates and disposes a new AnglesServiceClient in each operation. Loading
 * converts every connection and remembers the first connection's name as the default, while saving
 * only pushes newer AI collection info to connections whose names match. Saving defaults and
 * deleting do nothing, and copying throws NotSupportedException.
 */
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Services.Client.AnglesService
{
    /// <summary>
    /// Deserialized form of one connection record from the Angles service; GetDataSource reads only
    /// its Name, ClientDbId, AllParameters and ExtendedProperties.
    /// </summary>
    internal class AnglesConnection
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get; set; }
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }
        [Newtonsoft.Json.JsonProperty("subStorageType")]
        public string SubStorageType { get; set; }
        [Newtonsoft.Json.JsonProperty("type")]
        public string Type { get; set; }
        [Newtonsoft.Json.JsonProperty("internal")]
        public bool Internal { get; set; }
        [Newtonsoft.Json.JsonProperty("connectionTypeId")]
        public string ConnectionTypeId { get; set; }
        [Newtonsoft.Json.JsonProperty("clientDbId")]
        public string ClientDbId { get; set; }
        [Newtonsoft.Json.JsonProperty("accountId")]
        public string AccountId { get; set; }
        [Newtonsoft.Json.JsonProperty("allParameters")]
        public List<AllParameters> AllParameters { get; set; }
        [Newtonsoft.Json.JsonProperty("creatingUserName")]
        public string CreatingUserName { get; set; }
        [Newtonsoft.Json.JsonProperty("createdByUserID")]
        public string CreatedByUserId { get; set; }
        [Newtonsoft.Json.JsonProperty("createdDate")]
        public string CreatedDate { get; set; }
        [Newtonsoft.Json.JsonProperty("lastModifiedDate")]
        public string LastModifiedDate { get; set; }
        [Newtonsoft.Json.JsonProperty("lastModifiedByUserID")]
        public string LastModifiedByUserId { get; set; }
        [Newtonsoft.Json.JsonProperty("onPrem")]
        public bool OnPrem { get; set; }
        [Newtonsoft.Json.JsonProperty("extendedProperties")]
        public List<ExtendedProperties> ExtendedProperties { get; set; }
    }

    internal class Root
    {
        [Newtonsoft.Json.JsonProperty("content")]
        public List<AnglesConnection> Content { get; set; }
    }

    /// <summary>
    /// One key/value entry of a connection's settings, matched against the AnglesHelper key
    /// constants without regard to case.
    /// </summary>
    internal class AllParameters
    {
        [Newtonsoft.Json.JsonProperty("key")]
        public string Key { get; set; }
        [Newtonsoft.Json.JsonProperty("value")]
        public string Value { get; set; }
        [Newtonsoft.Json.JsonProperty("systemAccess")]
        public bool SystemAccess { get; set; }
    }

    /// <summary>
    /// Name/value pair holding extra connection metadata, read here for the AI collection
    /// identifier and its last configured date.
    /// </summary>
    internal class ExtendedProperties
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }
        [Newtonsoft.Json.JsonProperty("value")]
        public string Value { get; set; }
    }

    internal static class AnglesHelper
    {
        /// <summary>
        /// Keys looked up in AllParameters; matching ignores case, so stored keys in any casing are
        /// found.
        /// </summary>
        public const string BaseUrl = "BASE_URL";
        public const string Company = "COMPANY";
        public const string Language = "LANGUAGE";
        public const string ClientId = "CLIENT_ID";
        public const string ClientSecret = "CLIENT_SECRET";
        public const string TenantId = "TENANT_ID";
        public const string DisplayEmptyTables = "DISPLAY_EMPTY_TABLES";
        public const string DisplayRecordCount = "DISPLAY_RECORD_COUNT";
        public const string WebServiceTimeout = "WEB_SERVICE_TIMEOUT";
        public const string WebServiceInstance = "WEB_SERVICE_INSTANCE";
        public const string PageSize = "PAGE_SIZE";
        public const string MaxMessageSize = "MAX_MESSAGE_SIZE";
        public const string MaxRequestDuration = "MAX_REQUEST_DURATION";
        public const string WebClientDrillDownRegionFormat = "WEB_CLIENT_DRILL_DOWN_REGION_FORMAT";
        /// <summary>
        /// These two names are looked up in ExtendedProperties, not in AllParameters.
        /// </summary>
        public const string AICollectionID = "AICollectionID";
        public const string AICollectionLastConfiguredDate = "AICollectionLastConfiguredDate";

        /// <summary>
        /// Returns the trimmed value of the first parameter whose key matches, ignoring case. It
        /// returns null when the list is null, no key matches or the value is null, and
        /// GetDataSource relies on that null to fall back to its defaults.
        /// </summary>
        public static string GetParamValueFromKey(this AnglesConnection connection, string key)
        {
            return connection.AllParameters?.Find(x =>
                x.Key.Equals(key, StringComparison.OrdinalIgnoreCase))?.Value?.Trim();
        }

        /// <summary>
        /// Same lookup as GetParamValueFromKey, but over the extended property list and matched by
        /// name.
        /// </summary>
        public static string GetExtendedPropertyValue(this AnglesConnection connection, string name)
        {
            return connection.ExtendedProperties?.Find(x =>
                x.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Value?.Trim();
        }

        public static NavWebServiceDataSourceInfo GetDataSource(this AnglesConnection connection)
        {
            // Example: TENANT_ID "t1" and WEB_SERVICE_INSTANCE "prod" give "t1/prod", which
            // becomes WebServiceInstance "/v2.0/t1/prod" and WebClientDrilldownInstance "t1/prod".
            // A missing part concatenates as empty, giving "t1/" for instance.
            var webServiceTenantInstance = connection.GetParamValueFromKey(TenantId) + "/" +
                                           connection.GetParamValueFromKey(WebServiceInstance);
            // Each default after ?? applies only when the key is absent. A value that is present,
            // even one trimmed to empty, goes straight to int.Parse, bool.Parse or double.Parse,
            // which throw FormatException on malformed text; int.Parse and double.Parse also
            // follow the current culture. The connection Name becomes the data source name, which
            // SaveDataSources uses to match data sources back to connections.
            var ds = new NavWebServiceDataSourceInfo(connection.Name, false, DataSourceType.Angles)
            {
                WebServiceServer = connection.GetParamValueFromKey(BaseUrl),
                DefaultCompany = connection.GetParamValueFromKey(Company),
                WebServiceInstance = "/v2.0/" + webServiceTenantInstance,
                WebServiceCodeunit = "JetDataSource",
                LCID = int.Parse(connection.GetParamValueFromKey(Language) ?? "1033"),
                AuthenticationType = NavWebServiceAuthenticationType.AccessControlService,
                UserId = connection.GetParamValueFromKey(ClientId),
                Password = connection.GetParamValueFromKey(ClientSecret),
                Dynamics365AuthenticationTenant = connection.GetParamValueFromKey(TenantId),
                DisplayEmptyTables = bool.Parse(connection.GetParamValueFromKey(DisplayEmptyTables) ?? "true"),
                DisplayRecordCount = bool.Parse(connection.GetParamValueFromKey(DisplayRecordCount) ?? "false"),
                WebServiceTimeout = int.Parse(connection.GetParamValueFromKey(WebServiceTimeout) ?? "300"),
                PageSizeV2 = double.Parse(connection.GetParamValueFromKey(PageSize) ?? "10"),
                MaxMessageSize = int.Parse(connection.GetParamValueFromKey(MaxMessageSize) ?? "1024"),
                MaxRequestDuration = int.Parse(connection.GetParamValueFromKey(MaxRequestDuration) ?? "540"),
                WebClientDrilldownRegionFormat = connection.GetParamValueFromKey(WebClientDrillDownRegionFormat) ?? "en-US",
                WebClientDrilldownInstance = webServiceTenantInstance,
                ConnectionId = connection.ClientDbId,
                AICollectionId = connection.GetExtendedPropertyValue(AICollectionID) ?? string.Empty,
                AICollectionLastConfigured = connection.GetExtendedPropertyValue(AICollectionLastConfiguredDate) ?? string.Empty,
                Microsoft365UserAccountIdChanged = false
            };



            return ds;
        }
    }

    /// <summary>
    /// DefaultDataSourceName is the only state kept between calls.
    /// </summary>
    internal class DataSourceSettingsAnglesSerializer : IDataSourceSettingsSerializer
    {
        public DataSourceSettingsAnglesSerializer()
        {
        }

        public void SaveDataSources(IEnumerable<DataSourceInfo> dataSources, string defaultDataSourceName)
        {
            // Arguments are checked before any service call, and defaultDataSourceName must also
            // be non-blank.
            if (dataSources == null)
                throw new ArgumentNullException(nameof(dataSources));
            if (defaultDataSourceName == null)
                throw new ArgumentNullException(nameof(defaultDataSourceName));
            if (string.IsNullOrWhiteSpace(defaultDataSourceName))
                throw new ArgumentException("Value cannot be empty or whitespace.", nameof(defaultDataSourceName));

            using (var serviceClient = new AnglesServiceClient())
            {
                var anglesConnections = serviceClient.GetConnections().ToList();
                // Only NavWebServiceDataSourceInfo entries take part; OfType drops other data
                // source types.
                var dataSourceInfos = dataSources.OfType<NavWebServiceDataSourceInfo>().ToList();

                // Keeps connections whose name matches some incoming data source, keyed by name.
                // ToDictionary throws ArgumentException if the service returns two matching
                // connections with the same name.
                var anglesPreviousConnectionNames = anglesConnections.Where(c =>
                        dataSourceInfos.Any(ds => ds.Name == c.Name))
                    .ToDictionary(connection => connection.Name, connection => connection);

                foreach (var connectionName in anglesPreviousConnectionNames.Keys)
                {
                    // First cannot fail, because every key came from a name match; if several data
                    // sources share the name, the first one wins.
                    var dataSource = dataSourceInfos.First(ds => ds.Name == connectionName);
                    var previousConnection = anglesPreviousConnectionNames[connectionName];
                    // Rebuilding the stored connection as a data source puts its current AI
                    // collection values into the same form as the incoming ones for comparison.
                    var previousDataSource = AnglesHelper.GetDataSource(previousConnection);

                    // AI collection info is the only data written back to the service here.
                    if (ShouldUpdateAiCollectionInfo(dataSource, previousDataSource))
                    {
                        serviceClient.UpdateAiCollectionInfo(previousConnection,
                            (string)dataSource.AICollectionId,
                            (string)dataSource.AICollectionLastConfigured);
                    }
                }
            }
        }

        /// <summary>
        /// Cases to update AI collection info;
        /// | Source Last        | Clients Last       | Action |
        /// |--------------------|--------------------| ------ |
        /// | Same               | Any                | No     |
        /// | New                | Not Configured     | Yes    |
        /// | New                | Configured Before  | Yes    |
        /// | Old                | Not Configured     | Skip   |
        /// | Old                | Configured Before  | Skip   |
        /// </summary>
        private static bool ShouldUpdateAiCollectionInfo(NavWebServiceDataSourceInfo dataSource, NavWebServiceDataSourceInfo targetDataSource)
        {
            if (dataSource == null || targetDataSource == null)
                return false;

            // There is nothing to push when the incoming id or date is blank.
            if (string.IsNullOrWhiteSpace(dataSource.AICollectionId) || string.IsNullOrWhiteSpace(dataSource.AICollectionLastConfigured))
                return false;

            // A stored date that does not parse counts as never configured, so non-blank incoming
            // info is pushed even if its own date would not parse.
            if (!DateUtility.TryParseStoredDate(targetDataSource.AICollectionLastConfigured, out var targetAICollectionLastConfigured))
                return true;

            // With a valid stored date, an unreadable incoming date cannot be shown to be newer,
            // so there is no update.
            if (!DateUtility.TryParseStoredDate(dataSource.AICollectionLastConfigured, out var newAICollectionLastConfigured))
                return false;

            // Only strictly later dates count: equal timestamps give false, which matches the
            // "Same" row of the table.
            return newAICollectionLastConfigured > targetAICollectionLastConfigured;
        }

        public void SaveDefaults(IEnumerable<DataSourceInfo> dataSources, string defaultDataSourceName)
        {
            // Intenitionally empty, Angles sets the appropriate settings based on its state but BelroTia uses
            // the SettingsRepository to set these values.
        }

        /// <summary>
        /// Every connection is converted with GetDataSource, so one malformed numeric or boolean
        /// parameter makes the whole load throw.
        /// </summary>
        public IEnumerable<DataSourceInfo> LoadDataSources()
        {
            List<DataSourceInfo> collection = new List<DataSourceInfo>();
            using (var serviceClient = new AnglesServiceClient())
            {
                var connections = serviceClient.GetConnections().ToList();
                collection.AddRange(connections.Select((Func<AnglesConnection, NavWebServiceDataSourceInfo>)(connection => connection.GetDataSource())));

                // The first connection returned becomes the default and replaces any name set
                // earlier; with no connections, the earlier DefaultDataSourceName stays.
                var defaultConnection = connections.FirstOrDefault();
                if (defaultConnection != null)
                    DefaultDataSourceName = defaultConnection.Name;
            }

            return collection;
        }

        /// <summary>
        /// Shared by LoadDataSources and GetDefaultDataSourceName, and settable from outside; a
        /// non-empty value skips the service lookup in GetDefaultDataSourceName.
        /// </summary>
        public string DefaultDataSourceName { get; set; }

        public void DeleteDataSource(DataSourceInfo dataSourceInfo)
        {
            // Intenitionally empty, Angles doesn't support this operation.
        }

        public string GetDefaultDataSourceName()
        {
            // A cached non-empty name avoids a service call. Otherwise the first connection's name
            // is fetched and cached, and when the service returns no connections the current null
            // or empty value is returned.
            if (!string.IsNullOrEmpty(DefaultDataSourceName))
                return DefaultDataSourceName;

            using (var anglesServiceClient = new AnglesServiceClient())
            {
                var firstConnection = anglesServiceClient.GetConnections().FirstOrDefault();
                if (firstConnection != null)
                    DefaultDataSourceName = firstConnection.Name;
            }

            return DefaultDataSourceName;
        }

        public DataSourceInfo CopyDataSource(DataSourceInfo toCopy, string name)
        {
            // Angles doesn't support this operation.
            throw new NotSupportedException();
        }
    }
}
