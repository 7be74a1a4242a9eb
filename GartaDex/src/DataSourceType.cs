/*
 * Enumerates every data-source kind the program can name, from the early Navision, Great Plains,
 * Warehouse and Cube kinds to later cloud and web-service kinds. No values are given, so members
 * number from zero in declaration order: Navision is 0 and NoDataSource is 9. Only members 0 to
 * 17, other than NoDataSource, carry a ResourceKey; the rest carry none.
 */
using GartaDex.Attributes;

namespace GartaDex
{
    public enum DataSourceType
    {
        /// <summary>
        /// Each ResourceKey here passes a key string and two nulls; the key is "DataSourceType_"
        /// plus a name, but not always the member's own name.
        /// </summary>
        [ResourceKey("DataSourceType_Navision", null, null)]
        Navision,

        [ResourceKey("DataSourceType_Universal", null, null)]
        Universal,

        [ResourceKey("DataSourceType_GreatPlains", null, null)]
        GreatPlains,

        [ResourceKey("DataSourceType_Warehouse", null, null)]
        Warehouse,

        [ResourceKey("DataSourceType_Cube", null, null)]
        Cube,

        /// <summary>
        /// The keys on these four members end in "2", and the key on
        /// BusinessCentralWebServicesCloud drops the plural "s", so a key cannot be built from the
        /// member name.
        /// </summary>
        [ResourceKey("DataSourceType_NavisionWebService2", null, null)]
        NavisionWebService,
        [ResourceKey("DataSourceType_NavisionSql2", null, null)]
        NavisionSql,
        [ResourceKey("DataSourceType_NavisionSqlMultitenant2", null, null)]
        NavisionSqlMultitenant,
        [ResourceKey("DataSourceType_NavisionRemoteDataService2", null, null)]
        NavisionRemoteDataService,

        /// <summary>
        /// NoDataSource has no ResourceKey, and its value 9 sits between real kinds, so it is not a
        /// trailing end marker.
        /// </summary>
        NoDataSource,

        [ResourceKey("DataSourceType_GreatPlainsRemoteDataService", null, null)]
        GreatPlainsRemoteDataService,

        [ResourceKey("DataSourceType_WarehouseRemoteDataService", null, null)]
        WarehouseRemoteDataService,

        [ResourceKey("DataSourceType_BusinessCentralSql", null, null)]
        BusinessCentralSql,

        [ResourceKey("DataSourceType_BusinessCentralSqlMultitenant", null, null)]
        BusinessCentralSqlMultitenant,

        [ResourceKey("DataSourceType_BusinessCentralWebServiceCloud", null, null)]
        BusinessCentralWebServicesCloud,

        [ResourceKey("DataSourceType_BusinessCentralWebServiceOnPrem", null, null)]
        BusinessCentralWebServicesOnPrem,

        [ResourceKey("DataSourceType_CloudConnector", null, null)]
        CloudConnector,

        [ResourceKey("DataSourceType_SynapseWithFandSC", null, null)]
        SynapseWithFandSC,

        /// <summary>
        /// Inserting a member anywhere above the end shifts the integer of every member after it;
        /// NavModernDeployment is 18 only while the lines above stay unchanged.
        /// </summary>
        NavModernDeployment,
        NavisionOdbc,
        NavWebServices,
        BusinessCentral,
        BusinessCentralOnline,
        NavBusinessCentral,
        NavBusinessCentralOnline,
        GreatPlainsOdata,
        NavDemo,
        CloudCentral,
        NavRtcSoapRoleTailored,
        NavRtcSoapWebClient,
        Angles,

        // Names the web app (PririNor.Web) uses.
        BelroTia,
        BusinessCentralOnline100,
        BusinessCentralOnline110,
        BusinessCentralOnline120,
        BusinessCentralOnline130,
        CubeSqlServerAnalysisServices,
        CubeV1,
        DataServerGpSql,
        DataServerNavSql,
        DataServerWarehouseSql,
        DynamicsEveryWebService,
        DynamicsSaasSql,
        DynamicsSaasSqlMulti,
        DynamicsSaasWebService,
        GP2010,
        GP2017,
        /// <summary>
        /// Gp2010 and GP2010 differ only in letter case; both are distinct members, so parsing that
        /// ignores case cannot tell them apart.
        /// </summary>
        Gp2010,
        GpSqlServerSql,
        GpSqlServerWindows,
        Nav,
        Nav18,
        Nav2009,
        Nav2013V1,
        Nav5,
        Nav7,
        Nav9,
        NavAzureSql,
        NavDynamics365BusinessCentral,
        NavDynamics365FinanceOperations,
        NavOdata,
        NavRtc,
        NavSql,
        NavSqlMultitenantDrilldownOnly,
        NavSqlMultitenantReportsAndDrilldown,
        NavSqlWebServiceAccessKey,
        NavSqlWebServiceAzureAad,
        NavSqlWebServiceCertificate,
        NavSqlWebServiceClientCredentials,
        NavSqlWebServiceOdAccessKey,
        NavSqlWebServiceOdBasic,
        NavSqlWebServiceOdClientCredentials,
        NavSqlWebServiceOdOAuth,
        OracleEbs,
        Redshift,
        Snowflake,
        WarehouseSqlServerSql,
        WarehouseSqlServerWindows,
        WarehouseV1,
        CubeExcelImplicit,
        Sap,
        AnaplanBudget,
        BusinessCentralSandbox,
        BusinessCentralSaas,
        Odbc,
        OleDb,
        TextFile,

        // Named by the configuration console (Telrirex.Configuration.Console): sources read by QlikView, which cannot launch the Role Tailored client.
        Q,

        // Named by the data-source settings (Telrirex.DataSourceSettings): Business Central sources extended with web services.
        BusinessCentralExtendedSql,
        BusinessCentralExtendedRemoteService,
        // Named by the Excel add-in (Telrirex) ribbon.
        Lineos
    }
}
