using System;
using System.ServiceModel;
using Telrirex.Services.Shared.Attributes;
using Telrirex.Services.Shared.Faults;
using Telrirex.Services.Shared.Models;
using System.Collections.Generic;
using GartaDex;
using System.Xml.Linq;

namespace Telrirex.Services.Shared
{
    #region Contract

    [ServiceContract(Name = "IDataSourceService", Namespace = "https://BelroTia/PrinoRio/Services/2018/9")]
    [ServiceTierContractBehavior(typeof(IDataSourceService))]
    interface IDataSourceService
	{

        #region Set Logging Level

        /// <summary>
        /// Changes the TurboConnectServer's logging levels to the logging level passed in for the Turbo Connect Server type
        /// </summary>
        /// <param name="loggingLevel">The new logging level</param>
        [OperationContract(Name = "SetLoggingLevel")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void SetLoggingLevel(LoggingLevel loggingLevel);

        #endregion

        #region Get Logging Level

        /// <summary>
        /// Returns the Turbo Connect Server's current logging level
        /// </summary>
        [OperationContract(Name = "GetLoggingLevel")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        LoggingLevel GetLoggingLevel();

        #endregion
        
        #region Data Source Read Method

        /// <summary>
        /// Returns all data sources in marketplace
        /// </summary>
        [OperationContract(Name = "ReadDataSources")]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(UserHasNoDataSourcesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        DataSourceSettings[] ReadDataSources();
        #endregion

        #region Data Source Administration Read Method

        /// <summary>
        /// Returns all data sources in the marketplace for the admin portal
        /// </summary>
        [OperationContract(Name = "ReadDataSourcesAsAdmin")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        DataSourceUserDictionary ReadDataSourcesAsAdmin();
        #endregion

        #region Data Source Administration Read Data Source Method

        /// <summary>
        /// Returns a specific data source for the admin portal by the passed in id
        /// </summary>
        [OperationContract(Name = "ReadDataSourceAsAdmin")]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        DataSourceUserDictionary ReadDataSourceAsAdmin(long dataSourceId);
        #endregion

        #region Data Source Read Databases

        /// <summary>
        /// Returns the accessable databases for the connection string
        /// </summary>
        /// <param name="dataSourceSettings">Passed so this method is not dependent on being valid</param>
        /// <param name="loadAppDatabases">Set to true to include APP type databases in the returned list</param>
        [OperationContract(Name = "ReadDatabases")]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        string[] ReadDatabases(DataSourceSettings dataSourceSettings, bool loadAppDatabases = false);
        #endregion

        #region Read Datasource
        /// <summary>
        /// Returns a single data source with settings
        /// </summary>
        [OperationContract(Name = "ReadDataSource")]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        DataSourceSettings ReadDataSource(long id);
        #endregion

        #region Data Source Create Method

        /// <summary>
        /// Creates a new data source
        /// </summary>
        [OperationContract(Name = "CreateDataSource")]
        [FaultContract(typeof(DataSourceNameConflictFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        long CreateDataSource(DataSourceSettings settings);

        /// <summary>
        /// Creates a new shared data source
        /// </summary>
        [OperationContract(Name = "CreateDataSourceAsAdmin")]
        [FaultContract(typeof(SharedDataSourceNameConflictFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        long CreateDataSourceAsAdmin(DataSourceSettings settings);
        #endregion

        #region Data Source Update Methods

        /// <summary>
        /// Updates the passed in data sources
        /// </summary>
        [OperationContract(Name = "UpdateDataSources")]
        [FaultContract(typeof(DataSourceNameConflictFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void UpdateDataSources(IEnumerable<DataSourceSettings> settingsCollection);

        /// <summary>
        /// Updates the passed in data sources as an admin
        /// </summary>
        [OperationContract(Name = "UpdateDataSourcesAsAdmin")]
        [FaultContract(typeof(SharedDataSourceNameConflictFault))]
        [FaultContract(typeof(DataSourceNameConflictFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void UpdateDataSourcesAsAdmin(IEnumerable<DataSourceSettings> settingsCollection, string machineName = null);

        /// <summary>
        /// Updates the users that have access to the passed in data sources ( specialized admin case for when a group of users are added or removed from the group assigned to all data sources)
        /// </summary>
        [OperationContract(Name = "UpdateDataSourceUsersAsAdmin")]
        [FaultContract(typeof(UserNotFoundFault))]
        [FaultContract(typeof(DataSourceNameConflictFault))]
        [FaultContract(typeof(OrphanedPersonalDataSourceFault))]
        [FaultContract(typeof(PersonalDataSourceGroupAssociationFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void UpdateDataSourceUsersAsAdmin(Dictionary<long, IdentityCollection> dataSourceUsersCollection);
        #endregion

        #region Data Source Delete Method

        /// <summary>
        /// Deletes a data source
        /// </summary>
        [OperationContract(Name = "DeleteDataSource")]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void DeleteDataSource(long id);
        #endregion

        #region Authenticate Business Central Medthods

        /// <summary>
        /// Tests the authentication based on the passed in dataSourceId to check for BC specific settings
        /// </summary>
        /// <param name="dataSourceId"></param>
        /// <param name="userCredentials"></param>
        [OperationContract(Name = "AuthenticateBcDataSource")]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [FaultContract(typeof(BcCredentialsNotFoundFault))]
        [FaultContract(typeof(MsalAuthenticationFailedFault))]
        [FaultContract(typeof(M365EmailAuthenticationFailedFault))]
        void AuthenticateBcDataSource(long dataSourceId, UserCredentials userCredentials);
        #endregion

        #region Data Source Delete Method as admin

        /// <summary>
        /// Deletes a data source as an admin
        /// </summary>
        [OperationContract(Name = "DeleteDataSourceAsAdmin")]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void DeleteDataSourceAsAdmin(long id);
        #endregion

        #region Delete Data Sources as Admin (Delete many)

        /// <summary>
        /// Deletes several data sources as an admin
        /// </summary>
        [OperationContract(Name = "DeleteDataSourcesAsAdmin")]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void DeleteDataSourcesAsAdmin(long[] ids);
        #endregion

        #region User View Methods
        /// <summary>
        /// Saves the user's drilldown views
        /// </summary>
        /// <param name="dataSourceId">The key for the data source</param>
        [OperationContract(Name = "UpdateUserDrilldownViews")]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void UpdateUserDrilldownViews(long dataSourceId, string drilldownViews);

        /// <summary>
        /// Returns the user's drilldown views for the associated dataSource
        /// </summary>
        /// <param name="dataSourceId"></param>
        /// <returns>The user's drilldown views</returns>
        [OperationContract(Name = "ReadUserDrilldownViews")]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        string ReadUserDrilldownViews(long dataSourceId);
        #endregion

        #region Read List and Groups of Users

        /// <summary>
        /// Returns the entire list of users and identities ( plus the data sources they have access to )
        /// </summary>
        [OperationContract(Name = "ReadIdentities")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        Identity[] ReadIdentities();
        #endregion

        #region Jet Database Design Methods

        /// <summary>
        /// Saves/Updates the table details for the Jet Database Design caching and general Table Reflection.
        /// </summary>
        [OperationContract(Name = "CreateTableDetails")]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void CreateTableDetails(long dataSourceId, XElement tableDetails);

        /// <summary>
        /// Returns the Jet Database Design details for a single database table.
        /// This information contains the information about the tables used in Jet Excel and other addins to display the tables, the 
        /// columns in the table and the number of rows found in each table.
        /// </summary>
        [OperationContract(Name = "ReadSingleTableDetails")]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        XElement ReadSingleTableDetails(long dataSourceId, int tableNumber);

        /// <summary>
        /// Returns the Jet Database Design details.
        /// This information contains the information about the tables used in Jet Excel and other addins to display the tables, the 
        /// columns in the table and the number of rows found in each table.
        /// </summary>
        /// <param name="dataSourceId">The key for the data source</param>
        [OperationContract(Name = "ReadTableDetails")]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        XElement ReadTableDetails(long dataSourceId);
        #endregion

        #region User Favorites Methods

        /// <summary>
        /// Saves/updates the user's favorite pages
        /// </summary>
        /// <param name="dataSourceId">The key to the marketplace data source</param>
        /// <param name="userFavorites">The user's favorites report </param>
        [OperationContract(Name = "UpdateFavorites")]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void UpdateFavorites(long dataSourceId, string userFavorites);

        /// <summary>
        /// Returns the user's favorite pages
        /// </summary>
        /// <param name="dataSourceId">The key for the data source</param>
        /// <returns>The user's favorite pages</returns>
        [OperationContract(Name = "ReadFavorites")]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        string ReadFavorites(long dataSourceId);

        /// <summary>
        /// Clears the user's favorite pages
        /// </summary>
        /// <param name="dataSourceId">The key for the data source</param>
        [OperationContract(Name = "ClearFavorites")]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void ClearFavorites(long dataSourceId);
        #endregion

        #region Connect Health Methods
        #region Read Companies (Extensions, Orders, Reports, Employees, etc.)

        /// <summary>
        /// Returns the company names for the data source as the first item of the tuple, together
        /// with a single string as the second item. It declares the widest set of faults in this
        /// contract, covering missing or invalid credentials, missing BC credentials, an Office 365
        /// data source that has not been authorized, and BelroTiaExceptionFault. Callers therefore
        /// need to handle an authorization step before companies can be listed. callerIsJetHub
        /// defaults to false, so existing callers that omit it keep the non-hub behaviour. The
        /// result is a generic Tuple, so both items have to be serialized on the wire; changing the
        /// tuple's shape or item types is a breaking change for clients.
        /// </summary>
        [OperationContract(Name = "ReadCompanies")]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(BcCredentialsNotFoundFault))]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(Office365DataSourceNotAuthorizedFault))]
        [FaultContract(typeof(BelroTiaExceptionFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        Tuple<IEnumerable<string>, string> ReadCompanies(long dataSourceId, bool callerIsJetHub = false);
        #endregion
        #endregion

        #region Web Permission

        /// <summary>
        /// Adds read or write permission to an existing identity on the server that supports web tasks
        /// </summary>
        [OperationContract(Name = "AddIdentityWebPermission")]
        [FaultContract(typeof(UserNotFoundFault))]
        [FaultContract(typeof(GroupNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void AddIdentityWebPermission(Identity identity, PermissionType permission);

        /// <summary>
        /// Deletes read or write permission to an existing identity on the server that supports web tasks
        /// </summary>
        [OperationContract(Name = "DeleteIdentityWebPermission")]
        [FaultContract(typeof(UserNotFoundFault))]
        [FaultContract(typeof(GroupNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void DeleteIdentityWebPermission(Identity identity, PermissionType permission);



        /// <summary>
        /// Updates Read/Write permissions for a collection of identities on the server that supports web tasks
        /// </summary>
        [OperationContract(Name = "UpdateWebPermissionIdentities")]
        [FaultContract(typeof(UserNotFoundFault))]
        [FaultContract(typeof(GroupNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void UpdateWebPermissionIdentities(PermissionType permission, Identity[] identities);


        /// <summary>
        /// Returns read/write permissions for all identities on the server that supports web tasks
        /// </summary>
        [OperationContract(Name = "ReadIdentitiesWithPermissions")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        Identity[] ReadIdentitiesWithPermissions();

        #endregion

        #region User Authentication
        /// <summary>
        /// Changes the user's password
        /// </summary>
        /// <param name="credentials"></param>
        [OperationContract(Name = "UpdateUserPassword")]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(UserNotFoundFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void UpdateUserPassword(UserCredentials credentials);
        #endregion

        #region Active Directory Authentication
        /// <summary>
        /// Server call to compare the current license principle's active directory credentials with Active Directory server
        /// </summary>
        /// <returns>True for match</returns>
        [OperationContract(Name = "ValidateMyADCredentials")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        bool ValidateMyADCredentials();
        #endregion

        #region AuthCode
        /// <summary>
        /// This function exchanges AuthCode for AuthToken and saves the AuthCode on the Web Api
        /// </summary>
        /// <param name="dataSourceId"></param>
        /// <param name="userId"></param>
        /// <param name="authCode"></param>
        /// <param name="isCallerJetHub"></param>
        [OperationContract(Name = "ProcessAuthorizationCode")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(BcCredentialsNotFoundFault))]
        [FaultContract(typeof(Office365AuthCodeToAccessTokenFault))]
        bool ProcessAuthorizationCode(long dataSourceId, long userId, string authCode, bool isCallerJetHub = false);
        #endregion

        #region Syncronize Platform Connectors
        /// <summary>
        /// Receives a list of connector names to synchronize with the platform. Unlike most data
        /// source operations, it declares no DataSourceNotFoundFault, so it does not act on a
        /// single data source. A null or empty list is passed to the service as it is; how the
        /// service handles that is up to the implementation. Only the faults listed here reach the
        /// client as typed faults.
        /// </summary>
        [OperationContract(Name = "SynchronizeConnectors")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        void SynchronizeConnectors(List<string> connectors);

        /// <summary>
        /// Returns connector information as a PlatformConnectorHelper. That type must be
        /// serializable by the contract's serializer, because it is sent to the client as part of
        /// the reply. It declares the same set of faults as SynchronizeConnectors.
        /// </summary>
        [OperationContract(Name = "RetrieveConnectors")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        PlatformConnectorHelper RetrieveConnectors();
        #endregion
    }
    #endregion
}
