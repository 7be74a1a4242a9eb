using System;
using System.Reflection;

using GartaDex;

namespace Telrirex.Data.Shared
{
  /// <summary>
  /// Kinds of token a filter expression is split into.
  /// </summary>
  enum FilterTokenType
  {
    Compare,
    Parens,
    Operator,
    Range,
    Literal,

    Colon
  }

  /// <summary>
  /// Identifies the types of queries that can be sent to the Data namespace.
  /// </summary>
  [ Obfuscation( Exclude = true ) ]
  public enum GLQueryTypes
  {
    /// <summary>
    /// Balance is pinned at 0 and the rest follow in order, so the numeric values depend on
    /// declaration order.
    /// </summary>
    Balance = 0,
    Budget,
    Credits,
    Debits,
    Unknown
  }

  /// <summary>
  /// Provides a list of parameters that can be specified in what fields of a
  /// gentran statement.
  /// </summary>
  [ Obfuscation( Exclude = true ) ]
  enum GpGLWhats
  {
    /// <summary>
    /// Identifies [What Balance] = '&lt;amount&gt;'
    /// </summary>
    Balance = 0,

    /// <summary>
    /// Identifies [What Budget] = '&lt;amount&gt;'
    /// </summary>
    Budget, 

    /// <summary>
    /// Identifies [What Name] = &lt;name&gt;' and [Wh=]'&lt;account&gt;'
    /// </summary>
    Name,

    /// <summary>
    /// Values after Name are numbered by position; inserting a member renumbers every later one,
    /// including the ten segment entries.
    /// </summary>
    CategoryName,

    Accounts, 
    
    Categories, 
    
    Segment1, 
    Segment2, 
    Segment3, 
    Segment4,
    Segment5, 
    Segment6, 
    Segment7, 
    Segment8, 
    Segment9, 
    Segment10,

    // Combined lists that the GP GL values query refuses.
    SummarySource,
    AccountsAndSubAccounts,
    AccountsAndSegments,
    SegmentsOnly,

    // GL summary rows of the GP drilldown.
    Summary,
  }

  /// <summary>
  /// Provides a list of parameters that can be specified in what fields of a
  /// gentran statement.
  /// </summary>
  enum GpGLWheres
  {
    /// <summary>
    /// Identifies [Where Cell] = '&lt;cell&gt;'
    /// </summary>
    Cell = 0,

    /// <summary>
    /// Identifies [Where Rows] = '&lt;rows&gt;'
    /// </summary>
    Rows,

    /// <summary>
    /// Identifies [Where Columns] = '&lt;columns&gt;'
    /// </summary>
    Columns,

    /// <summary>
    /// Identifies [Where Sheets] = '&lt;sheets&gt;'
    /// </summary>
    Sheets
  }

  namespace Nav
  {
    /// <summary>
    /// Provides a list of function types that can be run against Navision.
    /// </summary>
    [ Obfuscation( Exclude = true ) ]
    enum FlowType
    {
      /// <summary>
      /// Sum is 0 and later values follow in order; Lookup must stay last unless callers rely on
      /// names only.
      /// </summary>
      Sum = 0,
      Average,
      Exist,
      Count,
      Min,
      Max,

      /// <summary>
      /// Does a lookup across tables using a foreign key.
      /// </summary>
      Lookup
    }

    /// <summary>
    /// How a table filter in a calculation formula gets its value.
    /// </summary>
    [ Obfuscation( Exclude = true ) ]
    enum NavCalcFormulaTableFilterType
    {
      /// <summary>
      /// Calculated value or constant
      /// </summary>
      CONST,

      /// <summary>
      /// Evaluate a filter based on the record of the table being calcluated
      /// </summary>
      FILTER,
      
      /// <summary>
      /// filter refers to a Field name
      /// </summary>
      FIELD
    }

    enum NavDateFormulaUnits
    {
      /// <summary>
      /// Unit codes of a date formula, numbered from 1, so a default of 0 is not a valid unit.
      /// </summary>
      C = 1,
      D = 2,
      WD = 3,
      W = 4,
      M = 5,
      Q = 6,
      Y = 7,
    }

    [ Obfuscation( Exclude = true ) ]
    public enum NavDrilldownType
    {
      /// <summary>
      /// Each member maps to a resource key used for its caption.
      /// </summary>
      [ ResourceKey( "NavDrilldownType_Grid" ) ]
      Grid,

      [ ResourceKey( "NavDrilldownType_ClassicClient" ) ]
      ClassicClient,

      [ ResourceKey( "NavDrilldownType_RoleTailoredClient2" ) ]
      RoleTailoredClient,

      [ ResourceKey( "NavDrilldownType_WebClient2" ) ]
      WebClient,

      // Drilldown that opens the query result as a text file.
      OpenTextFile
    }

    [ Obfuscation( Exclude = true ) ]
    public enum NavKeyAlgorithm
    {
      /// <summary>
      /// Picks how a key is chosen: by the leftmost matching fields or by the most matching fields.
      /// </summary>
      [ System.ComponentModel.Description("Leftmost Fields")]
      [ ResourceKey( "NavKeyAlgorithm_PrioritizeLeft" ) ]
      PrioritizeLeft,

      [ System.ComponentModel.Description( "Most Matching Fields" ) ]
      [ ResourceKey( "NavKeyAlgorithm_PrioritizeMost" ) ]
      PrioritizeMost,

      // Names the web app (PririNor.Web) uses.
      ECDSA,
      RSA
    }

    [ Obfuscation( Exclude = true ) ]
    public enum NavNetType
    {
      /// <summary>
      /// The first three members carry native-protocol short names in Description; the rest
      /// describe SQL network libraries.
      /// </summary>
      [ System.ComponentModel.Description( "tcps" ) ]
      [ ResourceKey( "NavNetType_NativeSecureTcp" ) ]
      NativeSecureTcp,

      [ System.ComponentModel.Description( "tcp" ) ]
      [ ResourceKey( "NavNetType_NativeTcp" ) ]
      NativeTcp,

      [ System.ComponentModel.Description( "netb" ) ]
      [ ResourceKey( "NavNetType_NativeNetB" ) ]
      NativeNetB,

      [ System.ComponentModel.Description( "Default" ) ]
      [ ResourceKey( "NavNetType_SqlDefault" ) ]
      SqlDefault,

      [ System.ComponentModel.Description( "Multiprotocol" ) ]
      [ ResourceKey( "NavNetType_SqlMultiProtocol" ) ]
      SqlMultiProtocol,

      [ System.ComponentModel.Description( "Named Pipes" ) ]
      [ ResourceKey( "NavNetType_SqlNamedPipe" ) ]
      SqlNamedPipe,

      [ System.ComponentModel.Description( "TCP/IP Sockets" ) ]
      [ ResourceKey( "NavNetType_SqlTcpSocket" ) ]
      SqlTcpSocket
    }

    // Authentication types for Web Service/Remote Service data sources.
    [ Obfuscation( Exclude = true ) ]
    public enum NavRemoteServiceAuthenticationType
    {
      /// <summary>
      /// Both Windows members reuse the same caption keys as the SQL and cube authentication
      /// enumerations.
      /// </summary>
      [ ResourceKey( "WindowsAuthenticationCurrentUserCaption" ) ]
      WindowsCurrentUser,

      [ ResourceKey( "WindowsAuthenticationOtherUserCaption" ) ]
      WindowsOtherUser,

      [ ResourceKey( "NavWebServiceAuthenticationType_NavUserPassword" ) ]
      NavUser,

      // The web service account of IIS (IisUserName, IisUserPassword, IisUserDomain).
      IIS,

      // Names the configuration console (Telrirex.Configuration.Console) uses.
      Basic,
      Ntlm,
      Default
    }

    [ Obfuscation( Exclude = true ) ]
    public enum NavSchemaObjectDropFormat
    {
      /// <summary>
      /// The values are pinned from 0 to 3 explicitly, so stored settings keep their meaning if the
      /// members are reordered.
      /// </summary>
      [ System.ComponentModel.Description( "Numbers" ) ]
      [ ResourceKey( "NavSchemaObjectDropFormat_Number" ) ]
      Number = 0,

      [ System.ComponentModel.Description( "Names" ) ]
      [ ResourceKey( "NavSchemaObjectDropFormat_Name" ) ]
      Name = 1,

      [ System.ComponentModel.Description( "Captions" ) ]
      [ ResourceKey( "NavSchemaObjectDropFormat_Caption" ) ]
      Caption = 2,

      [ System.ComponentModel.Description( "Numbers and Captions" ) ]
      [ ResourceKey( "NavSchemaObjectDropFormat_NumberCaption" ) ]
      NumberCaption = 3
    }

    /// <summary>
    /// Provides a list of different server connection types that can be used to
    /// connect to Navision.
    /// </summary>
    [ Obfuscation( Exclude = true ) ]
    public enum NavServerType
    {
      /// <summary>
      /// Local is pinned at 0; Native and Sql follow as 1 and 2.
      /// </summary>
      [ System.ComponentModel.Description( "Local Database File" ) ]
      [ ResourceKey( "NavServerType_Local" ) ]
      Local = 0,

      [ System.ComponentModel.Description( "Navision Database Server" ) ]
      [ ResourceKey( "NavServerType_Native" ) ]
      Native,

      [ System.ComponentModel.Description( "Microsoft SQL Server" ) ]
      [ ResourceKey( "NavServerType_Sql" ) ]
      Sql,

      // Names the configuration console (Telrirex.Configuration.Console) uses.
      NativeV5
    }

    /// <summary>
    /// Lists the possible authentication types to use when authenticating a DB
    /// server login request.
    /// </summary>
    [ Obfuscation( Exclude = true ) ]
    public enum NavSqlAuthenticationType
    {
      /// <summary>
      /// WindowsCurrentUser is 0, so a default value of this type selects current Windows user
      /// authentication.
      /// </summary>
      [ ResourceKey( "WindowsAuthenticationCurrentUserCaption" ) ]
      WindowsCurrentUser = 0,

      [ ResourceKey( "WindowsAuthenticationOtherUserCaption" ) ]
      WindowsOtherUser,

      [ ResourceKey( "SqlServerAuthenticationCaption" ) ]
      SqlServer
    }

    [ Obfuscation( Exclude = true ) ]
    public enum NavSqlUserRoleType
    {
      /// <summary>
      /// Shares its caption keys with the Windows and NAV user authentication enumerations.
      /// </summary>
      [ ResourceKey( "WindowsAuthenticationCurrentUserCaption" ) ]
      WindowsCurrentUser = 0,

      [ ResourceKey( "NavWebServiceAuthenticationType_NavUserPassword" ) ]
      NavUser
    }

    [ Obfuscation( Exclude = true ) ]
    public enum NavWebServiceAuthenticationType
    {
      // use windows authentication
      [ ResourceKey( "NavWebServiceAuthenticationType_Windows" ) ]
      Windows,

      // use the username and password fields
      [ ResourceKey( "NavWebServiceAuthenticationType_UserName" ) ]
      UserName,

      // use nav user and password
      [ ResourceKey( "NavWebServiceAuthenticationType_NavUserPassword" ) ]
      NavUserPassword,

      // authenticate to the web service using an access control master service
      [ ResourceKey( "NavWebServiceAuthenticationType_AccessControlService", null, "NavWebServiceAuthenticationType_ServiceToService" ) ]
      AccessControlService,

      // authenticate to the web service using Office365 authentication/OAuth2
      [ ResourceKey( "NavWebServiceAuthenticationType_Office365" ) ]
      Office365,

      // authenticate to the web service using Dynamics 365 authentication/OAuth2
      [ ResourceKey( "NavWebServiceAuthenticationType_Dynamics365" ) ]
      Dynamics365,
      Mailer,
      WebServiceAccessKey,

      // Names the configuration console (Telrirex.Configuration.Console) uses.
      WindowsCredentials,
      Certificate,

      // A web service without authentication, which the Excel add-in (Telrirex) accepts for Lineos.
      None
    }

    [ Obfuscation( Exclude = true ) ]
    public enum NavSqlDatabaseVersion
    {
      /// <summary>
      /// Versions are compared as integers, so every new member must stay in ascending numeric
      /// order with the others.
      /// </summary>
      NavMinSupportedVersion = 70000,
      BcMinSupportedVersion = 130240,
      Bc2019W2U15 = 130580,
      Bc2019W2U153 = 130670,
      Bc2020W1U16 = 130710,
      Bc2020W2U17 = 130920,
      Bc2023W2U23 = 131540,
      Bc2025W2U27 = 131681,
    }
  }

  namespace Ado
  {
    // Lists the available database data providers.
    enum DataProviders
    {
      /// <summary>
      /// None is 0, so a default value means no provider has been chosen.
      /// </summary>
      None = 0,
      Access,
      Odbc,
      Ole,
      Sql,
      FoxPro,
      Oracle,
      DB2,

      // Names the caption editor (Telrirex.CaptionEditor) uses.
      MySql,
      PostgreSql
    }
  }

  namespace Cubes
  {
    /// <summary>
    /// Only Windows authentication, for the current user or another account, is offered for cubes.
    /// </summary>
    [ Obfuscation( Exclude = true ) ]
    public enum CubeAuthenticationType
    {
      // authenticate using the windows user name and password
      // currents user specified at runtime
      [ ResourceKey( "WindowsAuthenticationCurrentUserCaption" ) ]
      WindowsCurrentUser,

      // authenticate using the windows user name and password of the
      // service account
      [ ResourceKey( "WindowsAuthenticationOtherUserCaption" ) ]
      WindowsOtherUser
    };
  }

  [ Obfuscation( Exclude = true ) ]
  public enum NewDataSourceConnectionType
  {
    /// <summary>
    /// This value identifies that the user should be prompted for the type of
    /// conenction to use.
    /// </summary>
    SelectConnectionMethodPrompt = 0,

    /// <summary>
    /// This value identifies a data source that connects to a Microsoft
    /// Dynamics NAV instance using web services.
    /// </summary>
    NavisionWebService = 1,

    /// <summary>
    /// This value identifies a data source that connects to a Microsoft
    /// Dynamics NAV instance that does not exist in an multi-tenant database
    /// using SQL server to get and store metadata.
    /// </summary>
    NavisionSql = 2,

    /// <summary>
    /// This value identifies a data source that connects to a Microsoft
    /// Dynamics NAV instance that does exist in an multi-tenant database
    /// using a direct SQL connection to get and store metadata.
    /// </summary>
    NavisionSqlMultitenant = 3,

    /// <summary>
    /// This value identifies a data source that connects to a Microsoft
    /// Dynamics NAV instance using a remote service as a proxy
    /// to get and store metadata.
    /// </summary>
    NavisionRemoteDataService = 4,

    /// <summary>
    /// This value identifies a data source that connects to a Microsoft
    /// Dynamics GP instance using ado and keeps all data storage local.
    /// </summary>
    GP = 5,

    /// <summary>
    /// This value identifies a data source that connects to a Microsoft
    /// Dynamics GP instance using a remote service as a proxy to get data.
    /// </summary>
    GPRemoteDataService = 6,

    /// <summary>
    /// This value identifies a data source that connects to a data warehouse
    /// using ado and keeps all data storage local.
    /// </summary>
    Warehouse = 7,

    /// <summary>
    /// This value identifies a data source that connects to a data warehouse
    /// instance using a remote service as a proxy to get data.
    /// </summary>
    WarehouseRemoteDataService = 8,

    /// <summary>
    /// This value identifies a data source that connects to a Microsoft
    /// Dynamics BC instance using a direct SQL database connection.
    /// </summary>
    BusinessCentralSql = 9,

    /// <summary>
    /// This value identifies a data source that connects to a Microsoft
    /// Dynamics BC instance using a direct SQL multi-tenant connection.
    /// </summary>
    BusinessCentralSqlMultitenant = 10,

    /// <summary>
    /// This value identifies a data source that connects to a BC Cloud Instance.
    /// </summary>
    BusinessCentralWebServicesCloud = 11,

    /// <summary>
    /// This value identifies a data source that connects to a BC OnPrem server.
    /// </summary>
    BusinessCentralWebServicesOnPrem = 12,

    /// <summary>
    /// CloudConnector is pinned at 13; SynapseWithFandSC takes 14 by position.
    /// </summary>
    CloudConnector = 13,

    SynapseWithFandSC,      // Business Central Synapse Connection        

    // Names the web app (PririNor.Web) uses.
    CubeDataServiceRemote,
    DynamicNavisionSql,
    DynamicNavisionSqlMulti,
    DynamicNavisionWebService,
    DynamicNavisionWebServiceCustomer,
    DynamicNavisionWebServiceSaas,
    GpSqlServer,
    GpWindows,
    GreatPlainsDataService,
    GreatPlainsDataServiceRemote,
    NavSqlWebServiceAccessKey,
    NavSqlWebServiceAzureAad,
    NavSqlWebServiceCertificate,
    NavSqlWebServiceClientCredentials,
    NavSqlWebServiceOdAccessKey,
    NavSqlWebServiceOdBasic,
    NavSqlWebServiceOdClientCredentials,
    NavSqlWebServiceOdOAuth,
    NavisionDataService,
    NavisionDataServiceRemote,
    OnPremisesNavisionSql,
    OnPremisesNavisionSqlMulti,
    Unknown,
    WarehouseSqlServerSql,
    WarehouseSqlServerWindows
  }

  [ Obfuscation( Exclude = true ) ]
  public enum NewDataSourceType
  {
    /// <summary>
    /// This value identifies that the user should be prompted for the type of
    /// database to connect to.
    /// </summary>
    SelectDatabasePrompt = 0,

    /// <summary>
    /// This value identifies a Microsfot Dynamics NAV 2013 database.
    /// </summary>
    Navision2013 = 1,

    /// <summary>
    /// This value identifies a Microsfot Dynamics NAV 2009 database.
    /// </summary>
    Navision2009 = 2,

    /// <summary>
    /// This value identifies a Microsfot Dynamics GP database.
    /// </summary>
    GreatPlains = 3,

    /// <summary>
    /// This value identifies a data warehouse.
    /// </summary>
    Warehouse = 4,

    /// <summary>
    /// This value identifies a cube.
    /// </summary>
    Cube = 5,

    /// <summary>
    /// This value identifies a general ADO database.
    /// </summary>
    Other = 6,

    /// <summary>
    /// This values identifies a BC database
    /// </summary>
    BusinessCentral = 7,

    /// <summary>
    /// This value identifies a BC instance using a cloud connector
    /// </summary>
    CloudConnector = 8,

    /// <summary>
    /// This value identifies a BC instance using a Synapse connection
    /// </summary>
    SynapseWithFandSC,

    // Names the web app (PririNor.Web) uses.
    CubeV1,
    DynamicsSaas,
    Gp,
    Gp2010,
    Nav,
    Nav2009,
    Nav2013V1,
    NavRtc,
    NavSql,
    NavSqlWebService,
    OtherOpenDatabaseV1,
    Unknown,
    WarehouseV1
  }

  /// <summary>
  /// Receives a batch of records along with their field list; each inner array is one record.
  /// </summary>
  delegate void NotifyDelegate( GartaDex.FieldCollection fields,
    object[][] records );

  /// <summary>
  /// Identifies the types of queries that can be sent to the Data namespace
  /// </summary>
  [ Obfuscation( Exclude = true ) ]
  enum QueryTypes
  {
    /// <summary>
    /// Used to query simple Count statistics from Source and retrieves the data
    /// combined locally using a complete record count per row grouping.
    /// </summary>
    Count = 0,

    /// <summary>
    /// Used to query simple Distinct Count statistics from Source and retrieves
    /// the data combined locally a grouped record count per row grouping.
    /// </summary>
    CountUnique,

    /// <summary>
    /// Used to query Sum statistics from Source.
    /// </summary>
    Sum,

    /// <summary>
    /// Used to query a location in a table that contains a value.
    /// </summary>
    Value,

    /// <summary>
    /// Used to query multiple locations from a table where each location
    /// contains a value.
    /// </summary>
    Values,

    /// <summary>
    /// Used to query a given data source for records from a specific table.
    /// </summary>
    Record,

    /// <summary>
    /// Used to query a given data source for multiple records for a specific
    /// table.
    /// </summary>
    Records,

    /// <summary>
    /// Used to query a given data source for a value stored in a specific
    /// field.
    /// </summary>
    Field,

    /// <summary>
    /// Used to query a given data source for multiple values stored in a specific
    /// field.
    /// </summary>
    Caption,

    /// <summary>
    /// Used to query for values to display in a look up window.
    /// </summary>
    Lookup,

    /// <summary>
    /// Used to query for values to display in a pivottable.
    /// </summary>
    CubeValue,

    /// <summary>
    /// This value identifies an unkown query type.
    /// </summary>
    Unknown,

    TableFields,

    FieldLookup,

    LinkDetails,

    DataManipulation,

    Parent,

    Child,

    // Query types of the NAV data sources and of the queries they send on to ADO.
    ListWithLinks,
    Table,
    IndexedRecords,
    SingleField,
    SelectUnique,
    Rows,
    List,
    Index,
    FieldValues,
    CalculateSum,
    PropertyOfRecord,
    NavigateKeyFieldsOnly,
    IndexForward,
    DrilldownSingleRecord,
    Drilldown,
    WellKnownQuery,
    ValuesInField,
    TableFieldsOrTableKeys,
    SingleValue,
    RecordSet,
    RecordList,
    RecordCount,
    PrimaryKeyOnly,
    Ping,
    LookupList,
    ListNavigate,
    LastRecord,
    KeyCount,
    First,
    Aggregate,

    // Query types of the worksheet functions (NL, GL) and of the GP queries.
    Link,
    Write,
    NoCase,
    GpGLTrialBalance,
    GpGLDescriptions,
    GpGLTrans,
    Distinct,
    Top,
    Simple,
    Standard,
    Max,
    MatchingRecordKey,

    // Query types of the formulas the function dropper writes.
    Telrirex,
    TableCount,
    Columns,

    // Query types the drilldown converts to or refuses: whole records and tables, FlowFields,
    // NF retrieval, and calculated or percent functions.
    FullRecord,
    FullTable,
    FlowField,
    RetrieveNf,
    Percent,
    Calc
  };

  /// <summary>
  /// TablesAndViews is 0, so the default lists both tables and views.
  /// </summary>
  [ Obfuscation( Exclude = true ) ]
  public enum TableListFilter
  {
    TablesAndViews = 0,
    Tables = 1,
    Views = 2
  }

  /// <summary>
  /// Selects whether a query returns data, its query text, or the query text for a drilldown.
  /// </summary>
  enum ResultTypes
  {
    Data,
    QueryString,
    DrilldownQueryString,

    Text,

    Image,

    RowsArray,

    Record,

    String,

    Default,

    // Whether a GL function returns one value or a result to replicate.
    SingleResult,

    ReplicateResult,

    // The text of the first SQL statement a GP GL query would run.
    QueryInfo,

    // Result types of the cube drilldown grid: a cell set, or rows read through a data reader.
    Cube,
    DataReader
  };

  /// <summary>
  /// The SortTypes enumerator identifies the different types of sorting that
  /// can be applied to a given column.
  /// </summary>
  [ Flags ]
  enum SortTypes : ushort
  {
    /// <summary>
    /// This is a flags enumeration with power-of-two values, so Sum can be combined with a
    /// direction, for example Ascending | Sum is 5.
    /// </summary>
    Ascending = 1,
    Descending = 2,
    Sum = 4
  }

  /// <summary>
  /// The SpecialFieldType enumerator provides a list of different types of
  /// special fields that can inserted by the core analysis engine when creating
  /// fields in a query result.
  /// </summary>
  [ Obfuscation( Exclude = true ) ]
  enum SpecialFieldType
  {
    /// <summary>
    /// This value identifies a normal field from the data source.
    /// </summary>
    Field = 0,

    /// <summary>
    /// This value identifies a special field to show as sum of values.
    /// </summary>
    Sum,
    /// <summary>
    /// FlowField, Average and Exist come before Count, so Count is 5 here but 3 in
    /// SpecialFilterType.
    /// </summary>
    FlowField,
    Average,
    Exist,

    /// <summary>
    /// This value identifies a special field to show a count of how many rows
    /// have been accumulated for the row.
    /// </summary>
    Count,

    Min,
    Max,

    Lookup,

    // A sum over a link filter's table.
    LinkSum
  }

  [ Obfuscation( Exclude = true ) ]
  enum SpecialFilterType
  {
    /// <summary>
    /// The numbering here does not match SpecialFieldType, so converting between the two by integer
    /// value gives wrong members.
    /// </summary>
    Sum = 0,
    Average,
    Exist,
    Count,
    Min,
    Max,
  }
}
