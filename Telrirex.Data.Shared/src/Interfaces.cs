using System.Collections.Generic;
using System.Reflection;

using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Cubes;
using Telrirex.Data.Shared.Nav;
using Telrirex.Data.Shared.Wrappers;
using GartaDex;
using GartaDex.Attributes;
using Telrirex.Services.Shared.Models;

using Microsoft.Data.SqlClient;

namespace Telrirex.Data.Shared
{
  /// <summary>
  /// Identifies an interface for role tailored cleints 
  /// </summary>
  [ Obfuscation( Exclude = true ) ]
  interface IAnglesConnection
  {
    /// <summary>
    /// Identifier of the current connection, which can be read and replaced.
    /// </summary>
    string ConnectionId { get; set; }
  }

  // Identifies classes that are capable of authenticating a connection.
  interface IAuthenticationInfo
  {
    // Gets or sets a value indicating whether to use windows authentication.
    SettingValue<bool> WindowsAuthentication { get; set; }

    // Gets or sets the user id (both Windows and SQL authentication).
    SettingValue<string> UserId { get; set; }

    // Gets or sets the password.
    SettingValue<string> Password { get; set; }

    // Gets or sets the method to use to authenticate with a SQL server.
    SettingValue<SqlAuthenticationMethod> SqlAuthenticationMethodType { get; set; }
  }

  /// <summary>
  /// Identifies information about how a connection to a database should be
  /// authenticated.
  /// </summary>
  [ Obfuscation( Exclude = true ) ]
  interface IAuthenticationTypeInfo< T >: IAuthenticationInfo
  {
    /// <summary>
    /// Gets or sets the type of authentication (Windows or Sql) that should be
    /// used to verify a connection.
    /// </summary>
    SettingValue< T > AuthenticationType { get; set; }

    /// <summary>
    /// Gets or sets optional domain name to use when authenticating a connection.
    /// </summary>
    SettingValue<string> Domain { get; set; }
  }

  /// <summary>
  /// Minimal description of a data source used for display.
  /// </summary>
  public interface IDataSourceDisplayInfo
  {
    // A value indicating whether the data source supports companies
    bool SupportsCompanies { get; }

    // name of the data source
    string Name { get; }
  }

  interface IFilteredQuery
  {
    /// <summary>
    /// Gets a collection of keyed values that should be filtered out on the
    /// data source.
    /// </summary>
    StringFilterCollection StringFilters { get; }

    /// <summary>
    /// Each filter kind is held in its own collection; all of them are read-only references that
    /// callers fill in.
    /// </summary>
    ArrayFilterCollection ArrayFilters { get; }

    QueryFilterCollection QueryFilters { get; }

    SortFieldCollection SortFields { get; }

    LinkFilterCollection LinkFilters { get; }

    /// <summary>
    /// Flow fields and formula fields share one collection type and are kept apart.
    /// </summary>
    SpecialFieldCollection FlowFields { get; }
    SpecialFieldCollection FormulaFields { get; }

    GartaDex.FieldCollection KeyFields { get; }
  }

  interface IIndexableQuery: IListQuery, ITableQuery, IFilteredQuery
  {
    /// <summary>
    /// Gets or sets
    /// since the last built index.
    /// </summary>
    int RecordNumber { get; set; }
  }

  interface ILimitableQuery: IListQuery, ITableQuery, IFilteredQuery
  {
    /// <summary>
    /// Limit is read together with LimitType; ScanLimit is set on its own.
    /// </summary>
    int Limit { get; set; }

    QueryLimitType LimitType { get; set; }

    int ScanLimit { get; set; }

    bool SmartLookup { get; set; }

    bool IncludeDuplicates { get; set; }

    bool ReturnValueCaptionPairs { get; set; }
  }

  /// <summary>
  /// Defines values that control how a query should be limited.
  /// </summary>
  interface IListQuery : ITableQuery, IFilteredQuery
  {
    #region 

    /// <summary>
    /// These flags change how rows are fetched; notification uses NotifyInterval together with
    /// NotifyDelegate.
    /// </summary>
    bool ApplyDefaultSort { get; set; }
    
    bool RequireBinaryData { get; set; }
    
    bool CalculateFlowFields { get; set; }
    
    bool EnablePreCacheJoins { get; set; }
    
    ushort NotifyInterval { get; set; }
    
    NotifyDelegate NotifyDelegate { get; set; }

    GartaDex.FieldCollection Fields { get; }

    bool OrderFields { get; set; }

    GartaDex.FieldCollection Measures { get; }

    bool TableIsIndexedView { get; set; }
    #endregion 
  }

  // Interface definition for navision authentication types
  [ Obfuscation( Exclude = true ) ]
  interface INavUserAuthenticationTypeInfo:
    IAuthenticationTypeInfo<NavRemoteServiceAuthenticationType>
  {
    // Gets or sets the NAV User Name.
    SettingValue<string> NavUserId { get; set; }

    // Gets or sets the NAV password for the navuser.
    SettingValue<string> NavPassword { get; set; }

    // Gets or sets the IIS web service user name.
    SettingValue<string> IisUserName { get; set; }

    // Gets or sets the IIS user password.
    SettingValue<string> IisUserPassword { get; set; }

    // Gets or sets the IIS user domain.
    SettingValue<string> IisUserDomain { get; set; }
  }

  /// <summary>
  /// The combined query contract; Clone returns a whole IQuery, so every facet is duplicated
  /// together.
  /// </summary>
  interface IQuery: ILimitableQuery, IListQuery, ITableQuery, IFilteredQuery,
    IIndexableQuery
  {
    ResultTypes ResultType { get; set; }

    QueryTypes QueryType { get; set; }

    RecordKey Key { get; set; }

    GpGLInfo GpGLInfo { get; set; }

    /// <summary>
    /// Null leaves caching unset; true and false set it explicitly.
    /// </summary>
    bool? CacheTables { get; set; }

    IQuery Clone();

    string SortRuleOverrideFunction { get; set; }
  }

  interface IRemoteDataSourceInfo
  {
    /// <summary>
    /// the capability of being an optional value means that we can omit specifying
    /// a value for a connection point, which we do if we are using an existing master service url as the server name
    /// </summary>
    [Serialize(SerializeMemberType.AlwaysCopy)]
    [DefaultScope(SettingScope.User, SettingScope.Shared)]
    SettingValue<string> Server { get; set; }

    /// <summary>
    /// Implementers carry the same serialization and scope attributes as their properties.
    /// </summary>
    [Serialize(SerializeMemberType.AlwaysCopy)]
    [DefaultScope(SettingScope.User, SettingScope.Shared)]
    SettingValue<int> Port { get; set; }

    /// <summary>
    /// legacy connection point setting, that is now encapsulated in a Server url format, BUT options to ignore once 
    /// format of server property is sufficient to replace headache of master service setting
    /// </summary>
    [Serialize(SerializeMemberType.AlwaysCopy)]
    [DefaultScope(SettingScope.User, SettingScope.Shared)]
    SettingValue<string> Instance { get; set; }

    /// <summary>
    /// option to specify a default company on a connection pointbase, allowing overriding the logined in user's default company
    /// </summary>
    [Serialize(SerializeMemberType.AlwaysCopy)]
    [DefaultScope(SettingScope.User)]
    SettingValue<string> DefaultCompany { get; set; }

    [Serialize(SerializeMemberType.AlwaysCopy)]
    [DefaultScope(SettingScope.User, SettingScope.User)]
    SettingValue<int> Timeout { get; set; }

    /// <summary>
    /// Has no setter and no serialization attribute, so its contents are not saved with the other
    /// settings.
    /// </summary>
    Dictionary<string, bool> TemporaryCertificates { get; }

    [Serialize(SerializeMemberType.AlwaysCopy)]
    [DefaultScope(SettingScope.User, SettingScope.Shared)]
    SettingValue<string> AllowedCertificateThumbprint { get; set; }
  }

  // Identifies a object contained in a data source schema.
  public interface ISchemaObject
  {
    string Name { get; }

    string DisplayName { get; }

    /// <summary>
    /// Only the favorite flag can be changed; the name and display name are read-only.
    /// </summary>
    bool IsFavorite { get; set; }
  }

  interface ITableQuery: IFilteredQuery
  {
    /// <summary>
    /// The table and schema name one source table; JoinTables holds any tables joined to it.
    /// </summary>
    string Table { get; set; }

    string Schema { get; set; }

    TableJoinCollection JoinTables { get; }
  }
}
