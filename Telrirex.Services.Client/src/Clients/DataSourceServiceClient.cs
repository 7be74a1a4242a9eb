using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;

using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using GartaDex;

namespace Telrirex.Services.Client.Clients
{
	/// <summary>
	/// Client class for the IDataSourceService
	/// </summary>
	internal class DataSourceServiceClient : ServiceClientBase<IDataSourceService>, IDataSourceService
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DataSourceServiceClient"/> class.
		/// </summary>
		/// <param name="headerProviders">The header providers.</param>
		/// <param name="binding">The WCF binding</param>
		/// <param name="remoteAddress">The remote address</param>
		public DataSourceServiceClient(IMessageHeaderProvider[] headerProviders, Binding binding, EndpointAddress remoteAddress)
			: base(headerProviders, binding, remoteAddress)
		{
		}

        /// <summary>
        /// Set the logging level
        /// </summary>
        /// <param name="loggingLevel">Logging level</param>
        public void SetLoggingLevel(LoggingLevel loggingLevel)
		{
			this.Invoke(() => this.Channel.SetLoggingLevel(loggingLevel));
		}

        /// <summary>
        /// Gets the app logging level
        /// </summary>
        /// <returns>The logging level for the calling app</returns>
        public LoggingLevel GetLoggingLevel()
		{
			return this.Invoke(() => this.Channel.GetLoggingLevel());
		}

        /// <summary>
        /// Reads the list of data sources.
        /// </summary>
        /// <returns>DataSource settings</returns>
        public DataSourceSettings[] ReadDataSources()
		{
			// The service returns encrypted settings; they are decrypted here before the caller
			// sees them. Null entries are dropped.
			var encryptedSettings = this.Invoke(this.Channel.ReadDataSources);
			return this.ToggleSettingsEncryption(encryptedSettings, true).ToArray();
		}

        /// <summary>
        /// Reads the list of data sources as admin.
        /// </summary>
        /// <returns>DataSource settings</returns>
        public DataSourceUserDictionary ReadDataSourcesAsAdmin()
		{
			// The dictionary keys are encrypted settings; only the keys are decrypted, and the
			// values are carried over unchanged.
			var encryptedDataSources = this.Invoke(this.Channel.ReadDataSourcesAsAdmin);
			var readyDataSources = this.ToggleSettingsEncryption(encryptedDataSources.Keys, true);

			// Need to recreate the dictionary since the encrypted data sources are not the same objects as
			// the readyDataSources.
			var result = new DataSourceUserDictionary();
			foreach (var dataSource in readyDataSources)
			{
				// Matches by Id because the decrypted objects are different instances. First
				// throws if no key matches, and with duplicate ids only the first key's value is
				// used.
				var sameIdDataSource =
					encryptedDataSources.Keys.First(ds => ds.Id == dataSource.Id);

				result.Add(dataSource, encryptedDataSources[sameIdDataSource]);
			}

			return result;
		}

        /// <summary>
        /// Reads the specified data source as admin.
        /// </summary>
        /// <param name="dataSourceId">The data source id.</param>
        /// <returns>DataSource settings</returns>
        public DataSourceUserDictionary ReadDataSourceAsAdmin(long dataSourceId)
		{
			// Same rebuild as for the full list, applied to the result for one data source.
			var encryptedDataSources = this.Invoke(() => this.Channel.ReadDataSourceAsAdmin(dataSourceId));
			var readyDataSources = this.ToggleSettingsEncryption(encryptedDataSources.Keys, true);

			// Need to recreate the dictionary since the encrypted data sources are not the same objects as
			// the readyDataSources.
			var result = new DataSourceUserDictionary();
			foreach (var dataSource in readyDataSources)
			{
				var sameIdDataSource =
					encryptedDataSources.Keys.First(ds => ds.Id == dataSource.Id);

				result.Add(dataSource, encryptedDataSources[sameIdDataSource]);
			}

			return result;
		}

        /// <summary>
        /// Gets all SQL Server databases for specified data source settings
        /// </summary>
        /// <param name="dataSourceSettings">The data source settings.</param>
        /// <param name="loadAppDatabases">Whether or not to load "App" databases</param>
        /// <returns>An array of database names</returns>
        /// <exception cref="System.ArgumentNullException">dataSourceSettings</exception>
        public string[] ReadDatabases(DataSourceSettings dataSourceSettings, bool loadAppDatabases = false)
		{
			if (dataSourceSettings == null)
			{
				throw new ArgumentNullException(nameof(dataSourceSettings));
			}

			// The settings are sent as given, without the encryption applied on create and update.
			return this.Invoke(() => this.Channel.ReadDatabases(dataSourceSettings, loadAppDatabases));
		}

        /// <summary>
        /// Reads the data source with the specified id
        /// </summary>
        /// <param name="id">id of a specific data source</param>
        /// <returns>DataSource settings</returns>
        public DataSourceSettings ReadDataSource(long id)
		{
			return this.Invoke(() => this.Channel.ReadDataSource(id)).Decrypt();
		}

        /// <summary>
        /// Creates the data source using settings.
        /// </summary>
        /// <param name="settings">The data source settings.</param>
        /// <returns>The Id of the created data source</returns>
        public long CreateDataSource(DataSourceSettings settings)
		{
			// A null settings value is not rejected here and is passed on to the service as null.
			DataSourceSettings clonedSettings = null;
			if (settings != null)
			{
				// Encrypt is applied before sending, so the service receives encrypted settings.
				clonedSettings = settings.Encrypt();
			}

			return this.Invoke(() => this.Channel.CreateDataSource(clonedSettings));
		}

        /// <summary>
        /// Creates the data source using settings. Requires an admin instance of the configuration
        /// Service.
        /// </summary>
        /// <param name="settings">The data source settings.</param>
        /// <returns>The Id of the created data source</returns>
        public long CreateDataSourceAsAdmin(DataSourceSettings settings)
		{
			DataSourceSettings clonedSettings = null;
			if (settings != null)
			{
				clonedSettings = settings.Encrypt();
			}

			return this.Invoke(() => this.Channel.CreateDataSourceAsAdmin(clonedSettings));
		}

        /// <summary>
        /// Updates the selected data sources.
        /// </summary>
        /// <param name="settings">The collection of updated data source settings.</param>
        public void UpdateDataSources(IEnumerable<DataSourceSettings> settings)
		{
			IEnumerable<DataSourceSettings> dataSources = null;

			if (settings != null)
			{
				// The list is built eagerly, so the input is enumerated once, before the call.
				// Null entries are dropped and the rest are encrypted.
				dataSources = this.ToggleSettingsEncryption(settings, false);
			}

			this.Invoke(() => this.Channel.UpdateDataSources(dataSources));
		}

        /// <summary>
        /// Updates the datasource as admin.
        /// Requires an admin instance of the configuration service.
        /// </summary>
        /// <param name="settingsCollection">DataSources collection</param>
        /// <param name="machineName">Name of the dealer server</param>
        public void UpdateDataSourcesAsAdmin(IEnumerable<DataSourceSettings> settingsCollection, string machineName = null)
		{
			IEnumerable<DataSourceSettings> dataSources = null;

			if (settingsCollection != null)
			{
				// Same eager encryption as UpdateDataSources; machineName is passed through
				// unchanged.
				dataSources = this.ToggleSettingsEncryption(settingsCollection, false);
			}

			this.Invoke(() => this.Channel.UpdateDataSourcesAsAdmin(dataSources, machineName));
		}

        /// <summary>
        /// Updates the datasourceusers as admin.
        /// Requires an admin instance of the configuration service
        /// </summary>
        /// <param name="dataSourceUsersCollection">DataSource to Users collection</param>
        public void UpdateDataSourceUsersAsAdmin(Dictionary<long, IdentityCollection> dataSourceUsersCollection)
		{
			this.Invoke(() => this.Channel.UpdateDataSourceUsersAsAdmin(dataSourceUsersCollection));
		}

        /// <summary>
        /// Authenticates the BC data source.
        /// </summary>
        /// <param name="dataSourceId">The data source id.</param>
        /// <param name="userCredentials">The user credentials.</param>
        public void AuthenticateBcDataSource(long dataSourceId, UserCredentials userCredentials)
		{
			this.Invoke(
				() => this.Channel.AuthenticateBcDataSource(dataSourceId, userCredentials));
		}

        /// <summary>
        /// Deletes the data source with the specified id
        /// </summary>
        /// <param name="id">The id of a specific data source</param>
        public void DeleteDataSource(long id)
		{
			this.Invoke(() => this.Channel.DeleteDataSource(id));
		}

        /// <summary>
        /// Deletes the data source as admin.
        /// Requires an admin instance of the configuration service.
        /// </summary>
        /// <param name="id">The id of the data source.</param>
        public void DeleteDataSourceAsAdmin(long id)
		{
			this.Invoke(() => this.Channel.DeleteDataSourceAsAdmin(id));
		}

        /// <summary>
        /// Deletes the data sources as admin.
        /// Requires an admin instance of the configuration service.
        /// </summary>
        /// <param name="ids">The ids of the data source.</param>
        public void DeleteDataSourcesAsAdmin(long[] ids)
		{
			this.Invoke(() => this.Channel.DeleteDataSourcesAsAdmin(ids));
		}

        /// <summary>
        /// Updates the user drilldown view.
        /// </summary>
        /// <param name="dataSourceId">The data source id.</param>
        /// <param name="drilldownViews">The drilldownviews.</param>
        public void UpdateUserDrilldownViews(long dataSourceId, string drilldownViews)
		{
			this.Invoke(() => this.Channel.UpdateUserDrilldownViews(dataSourceId, drilldownViews));
		}

        /// <summary>
        /// Reads the user dashboards.
        /// </summary>
        /// <param name="dataSourceId">The datasource id.</param>
        /// <returns>The drilldown view xml</returns>
        public string ReadUserDrilldownViews(long dataSourceId)
		{
			return this.Invoke(() => this.Channel.ReadUserDrilldownViews(dataSourceId));
		}

        /// <summary>
        /// Adds a permission for an identity in the web portal
        /// </summary>
        /// <param name="identity">Identity to add</param>
        /// <param name="permission">Permission to add</param>
        public void AddIdentityWebPermission(Identity identity, PermissionType permission)
		{
			// Null identities are rejected on the client before any call is made.
			if (identity == null)
			{
				throw new ArgumentNullException(nameof(identity));
			}

			Invoke(() =>
			{
				this.Channel.AddIdentityWebPermission(identity, permission);
			});
		}

        /// <summary>
        /// Deletes a permission for an identity in the web portal
        /// </summary>
        /// <param name="identity">Identity to remove</param>
        /// <param name="permission">Permission to remove</param>
        public void DeleteIdentityWebPermission(Identity identity, PermissionType permission)
		{
			if (identity == null)
			{
				throw new ArgumentNullException(nameof(identity));
			}

			Invoke(() =>
			{
				this.Channel.DeleteIdentityWebPermission(identity, permission);
			});
		}

        /// <summary>
        /// Updates all the identities for a given permission in the web portal
        /// </summary>
        /// <param name="permission">Permission to update</param>
        /// <param name="identities">The identities</param>
        public void UpdateWebPermissionIdentities(PermissionType permission, Identity[] identities)
		{
			// An empty array is allowed and goes to the service; only null is rejected.
			if (identities == null)
			{
				throw new ArgumentNullException(nameof(identities));
			}

			Invoke(() =>
			{
				this.Channel.UpdateWebPermissionIdentities(permission, identities);
			});
		}

        /// <summary>
        /// Retrieves all identities in the web permissions table
        /// </summary>
        /// <returns>The array of distinct identities</returns>
        public Identity[] ReadIdentities()
		{
			return this.Invoke(() => this.Channel.ReadIdentities());
		}

        /// <summary>
        /// Retrieves identities with all permissions in the web portal
        /// </summary>
        /// <returns>The identities with permissions</returns>
        public Identity[] ReadIdentitiesWithPermissions()
		{
			return this.Invoke(() => this.Channel.ReadIdentitiesWithPermissions());
		}

        /// <summary>
        /// Create table details for the specified data source
        /// </summary>
        /// <param name="dataSourceId">The datasource id</param>
        /// <param name="tableDetails">The table details xml to create</param>
        public void CreateTableDetails(long dataSourceId, XElement tableDetails)
		{
			Invoke(() =>
			{
				this.Channel.CreateTableDetails(dataSourceId, tableDetails);
			});
		}

        /// <summary>
        /// Reads single table detail for the specified table.
        /// </summary>
        /// <param name="dataSourceId">The datasource id</param>
        /// <param name="tableNumber">The table number</param>
        /// <returns>The table_details xml</returns>
        public XElement ReadSingleTableDetails(long dataSourceId, int tableNumber)
		{
			return
				this.Invoke(() => this.Channel.ReadSingleTableDetails(dataSourceId, tableNumber));
		}

        /// <summary>
        /// Reads table details for the specified datasource.
        /// </summary>
        /// <param name="dataSourceId">The datasource id</param>
        /// <returns>The table_details xml</returns>
        public XElement ReadTableDetails(long dataSourceId)
		{
			return this.Invoke(() => this.Channel.ReadTableDetails(dataSourceId));
		}

        /// <summary>
        /// Updates the favorites
        /// </summary>
        /// <param name="dataSourceId">The datasource id</param>
        /// <param name="userFavorites">The user favorites</param>
        public void UpdateFavorites(long dataSourceId, string userFavorites)
		{
			// Empty strings are rejected along with null; ClearFavorites is the call that removes
			// favorites.
			if (string.IsNullOrEmpty(userFavorites))
			{
				throw new ArgumentNullException(nameof(userFavorites));
			}

			Invoke(() =>
			{
				this.Channel.UpdateFavorites(dataSourceId, userFavorites);
			});
		}

        /// <summary>
        /// Reads the user favorites.
        /// </summary>
        /// <param name="dataSourceId">The datasource id.</param>
        /// <returns>The user favorites.</returns>
        public string ReadFavorites(long dataSourceId)
		{
			return this.Invoke(() => this.Channel.ReadFavorites(dataSourceId));
		}

        /// <summary>
        /// Clears the favorites
        /// </summary>
        /// <param name="dataSourceId">The datasource id</param>
        public void ClearFavorites(long dataSourceId)
		{
			Invoke(() =>
			{
				this.Channel.ClearFavorites(dataSourceId);
			});
		}

        /// <summary>
        /// Reads the companies from the company table
        /// </summary>
        /// <param name="dataSourceId">The data source id</param>
        /// <param name="callerIsJetHub">Boolean value indicating whether the calling application is Jet Hub.</param>
        /// <returns>A tuple that contains a collection of companies and a pattern.</returns>
        public Tuple<IEnumerable<string>, string> ReadCompanies(long dataSourceId, bool callerIsJetHub = false)
		{
			return Invoke(() => this.Channel.ReadCompanies(dataSourceId, callerIsJetHub));
		}

        /// <summary>
        /// Updates the user's password
        /// </summary>
        /// <param name="credentials">Username and password</param>
        public void UpdateUserPassword(UserCredentials credentials)
		{
			if (credentials == null)
			{
				throw new ArgumentNullException(nameof(credentials));
			}

			Invoke(() =>
			{
				this.Channel.UpdateUserPassword(credentials);
			});
		}

        /// <summary>
        /// Validates the user's Windows Credentials against their Active Directory Servers(s)
        /// </summary>
        /// <returns>True if the credentials are valid; otherwise, false</returns>
        public bool ValidateMyADCredentials()
		{
			return Invoke(() =>
			{
				return this.Channel.ValidateMyADCredentials();
			});
		}

        /// <summary>
        /// Authenticate our user from the authorization code.
        /// </summary>
        /// <param name="dataSourceId">The id of the datasource that was used to authenticate the user with AAD/IDS</param>
        /// <param name="userId">The id of the user attempting to authorize.</param>
        /// <param name="authCode"> The authorization code passed to us via the auth redirect.</param>
        /// <param name="isCallerJetHub">Boolean value indicating whether the calling application is Jet Hub.</param>
        /// <returns>True if the user has authorized the application.</returns>
        public bool ProcessAuthorizationCode(long dataSourceId, long userId, string authCode, bool isCallerJetHub = false)
		{
			return Invoke(() =>
			{
				return this.Channel.ProcessAuthorizationCode(dataSourceId, userId, authCode, isCallerJetHub);
			});
		}


        /// <summary>
        /// Synchronizes the connectors.
        /// </summary>
        /// <param name="connectors">The connectors.</param>
        public void SynchronizeConnectors(List<string> connectors)
		{
			this.Invoke(() =>
			{
				this.Channel.SynchronizeConnectors(connectors);
			});
		}

        /// <summary>
        /// Retrieve Connectors
        /// </summary>
        /// <returns>The connectors</returns>
        public PlatformConnectorHelper RetrieveConnectors()
		{
			return this.Invoke(() =>
			{
				return this.Channel.RetrieveConnectors();
			});
		}


		/// <summary>
		/// isEncrypted describes the input. True decrypts data received from the service, and false
		/// encrypts data to be sent. The result is always a new list without null entries.
		/// </summary>
		private IEnumerable<DataSourceSettings> ToggleSettingsEncryption(IEnumerable<DataSourceSettings> dataSources, bool isEncrypted)
		{
			List<DataSourceSettings> clonedDataSources = new List<DataSourceSettings>();

			foreach (var settings in dataSources.Where(settings => settings != null))
			{
				clonedDataSources.Add(isEncrypted ? settings.Decrypt() : settings.Encrypt());
			}

			return clonedDataSources;
		}
	}
}
