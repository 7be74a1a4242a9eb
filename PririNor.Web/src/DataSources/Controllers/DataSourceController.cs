/*
 * Serves the admin pages for shared data sources as JSON endpoints: creating, renaming, deleting
 * and listing data sources, reading database names from a server, and reading and editing which
 * identities may use each shared source. Nearly every action first gets a DataSourceServiceClient
 * through TryGetDataSourceServiceClient and disposes it with a using block. When no client is
 * obtained, the action falls back to ActionError with a generic message or to an empty result.
 * Stored data arrives as DataSourceSettings paired with an IdentityCollection, is wrapped by
 * DataSourceInfo.Create, edited from posted view models, and sent back through ToSettings(false).
 * Permission edits are read-modify-write: current collections are fetched, changed in memory and
 * written back in one call.
 */
namespace PririNor.Web.Areas.DataSources.Controllers {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Web.Mvc;
    using Telrirex.Data.Shared;
    using Telrirex.Data.Shared.Ado;
    using Telrirex.Data.Shared.Cubes;
    using Telrirex.Data.Shared.Nav;
    using Helpers;
    using Web.Controllers;
    using Web.Helpers;
    using GartaDex;
    using GartaDex.Resources;
    using Areas.Accounts.Models;
    using Models;
    using Models.Ado;
    using Models.Cubes;
    using Models.Nav;
    using Telrirex.Services.Shared.Web;
    using Services = Telrirex.Services.Client.Clients;
    using SsModels = Telrirex.Services.Shared.Models;
    using SsWeb = Telrirex.Services.Shared.Web;

    // Controllers
    [AjaxAuthorize]
    [Authorize]
    [SessionExpired]
    [Obfuscation(Exclude = true)]
    public class DataSourceController : NimbusControllerBase {
        // GET: /Datasources/Datasource/
        [AdminAuthorize]
        public ActionResult Index() { return View(); }

        // Posts
        [HttpPost]
        public ActionResult AddDataSource(string name, NewDataSourceType newDataSourceType, bool connectionMethodRequired,
            NewDataSourceConnectionType? connectionType) {
            // Maps the wizard choices to the stored type before anything is created. For example,
            // NavSqlWebService with no connection method required ends up as NavSql; see
            // ConvertToDataSourceType for the rules.
            var newDataSourceDataSourceType = ConvertToDataSourceType(newDataSourceType, connectionMethodRequired, connectionType);

            // Builds fresh info with the third argument true and converts it to the settings shape
            // the service accepts; no id is set here, the service assigns it.
            var dataSource = DataSourceInfo.Create(name, newDataSourceDataSourceType, true).ToSettings(false);

            if (TryGetDataSourceServiceClient(out Services.DataSourceServiceClient dataSourceServiceClient)) {
                using (dataSourceServiceClient) {
                    // The id returned by the service both keys the user binding below and is the
                    // JSON result of the action.
                    var dataSourceId = dataSourceServiceClient.CreateDataSourceAsAdmin(dataSource);

                    var identityViewModel = SessionWrapper.CurrentUser;
                    // Rebuilds the session user as a service Identity carrying id, domain, name,
                    // security level, create right, type and Uuid; the other constructor slots are
                    // left null or default.
                    var identity = new SsModels.Identity(identityViewModel.Id,
                                                identityViewModel.Domain,
                                                identityViewModel.Name,
                                                identityViewModel.SecurityLevel,
                                                identityViewModel.CanCreateDataSources,
                                                identityViewModel.Type,
                                                null,
                                                null,
                                                default(bool?),
                                                default(Guid?),
                                                null,
                                                null,
                                                identityViewModel.Uuid);

                    // A single entry keyed by the new id, whose collection holds just the creating
                    // user.
                    var newBindingDataSourceViewModels =
                        new Dictionary<long, SsModels.IdentityCollection> { { dataSourceId, new SsModels.IdentityCollection(new[] { identity }) } };

                    // Has to run after CreateDataSourceAsAdmin, because the binding is keyed by
                    // the id that call returned.
                    dataSourceServiceClient.UpdateDataSourceUsersAsAdmin(newBindingDataSourceViewModels);

                    return Json(dataSourceId);
                }
            }

            // Reached only when no service client could be obtained.
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Renames a stored data source and applies the posted view model. The stored settings are
        /// read by id, the name is set from the post, the result is wrapped as DataSourceInfo and
        /// passed to dataSource.UpdateDataSource, and a single-item update is then sent.
        /// dataSource.Id must have a value, since Id.Value throws InvalidOperationException when it
        /// is null.
        /// </summary>
        [HttpPost]
        public ActionResult SaveDataSource(DataSourceViewModel dataSource) {
            if (TryGetDataSourceServiceClient(out Services.DataSourceServiceClient dataSourceServiceClient)) {
                using (dataSourceServiceClient) {
                    // ReadDataSourceAsAdmin returns a map from settings to identities; only the
                    // settings key of its first entry is used.
                    var info = dataSourceServiceClient.ReadDataSourceAsAdmin(dataSource.Id.Value).Keys.FirstOrDefault();
                    info.Name = dataSource.Name;

                    // The name is set on the raw settings before wrapping, so the wrapped info
                    // already carries the new name.
                    var updatedInfo = DataSourceInfo.Create(info);
                    dataSource.UpdateDataSource(updatedInfo);

                    dataSourceServiceClient.UpdateDataSourcesAsAdmin(new[] { updatedInfo.ToSettings(false) });

                    // Success has no body, only status 200.
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Lists database names on the server described by the posted form, without saving
        /// anything. The stored record supplies the data source type and any password the form
        /// leaves blank, while the posted view model supplies the connection fields. The stored
        /// type picks the helper, and the view model is cast to the matching subclass, so a posted
        /// model of another subclass makes the cast throw InvalidCastException.
        /// </summary>
        [HttpPost]
        public ActionResult LoadDatabases(DataSourceViewModel dataSource, bool readAppDatabases = false) {
            if (TryGetDataSourceServiceClient(out Services.DataSourceServiceClient dataSourceServiceClient)) {
                // Stays null when the stored info is none of the four handled kinds, and that null
                // is then sent as the JSON result.
                string[] dataSources = null;

                using (dataSourceServiceClient) {
                    var info = DataSourceInfo.Create(dataSourceServiceClient.ReadDataSourceAsAdmin(dataSource.Id.Value).Keys.FirstOrDefault());
                    // The kinds are tested in the order NavSql, Gp, Warehouse, Cube, and the first
                    // successful cast wins.
                    var navSqlInfo = info as NavSqlDataSourceInfo;

                    if (navSqlInfo != null) {
                        // readAppDatabases only reaches the NavSql branch; the other helpers
                        // always pass false to ReadDatabases.
                        dataSources = ReadNavSqlDatabases(navSqlInfo, (NavSqlDataSourceViewModel)dataSource, dataSourceServiceClient, readAppDatabases);
                    }
                    else {
                        var gpInfo = info as GpDataSourceInfo;

                        if (gpInfo != null) {
                            dataSources = ReadGpDatabases(gpInfo, (GpDataSourceViewModel)dataSource, dataSourceServiceClient);
                        }
                        else {
                            var warehouseDataSourceInfo = info as WarehouseDataSourceInfo;

                            if (warehouseDataSourceInfo != null) {
                                dataSources = ReadWarehouseDatabases(warehouseDataSourceInfo, (WarehouseDataSourceViewModel)dataSource, dataSourceServiceClient);
                            }
                            else {
                                var cubeInfo = info as CubeDataSourceInfo;

                                if (cubeInfo != null) {
                                    dataSources = ReadCubeDatabases(cubeInfo, (CubeDataSourceViewModel)dataSource, dataSourceServiceClient);
                                }
                            }
                        }
                    }

                    return Json(dataSources);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Returns one stored data source as a view model for the edit form, built with an empty
        /// identity list, so this reply carries no user bindings.
        /// </summary>
        [HttpPost]
        public ActionResult ReadDataSource(long dataSourceId) {
            if (TryGetDataSourceServiceClient(out Services.DataSourceServiceClient dataSourceServiceClient)) {
                using (dataSourceServiceClient) {
                    var ds = DataSourceViewModel
                        .Create(DataSourceInfo.Create(dataSourceServiceClient.ReadDataSourceAsAdmin(dataSourceId).Keys.FirstOrDefault()),
                                new List<IdentityViewModel>());

                    return Json(ds);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Both lists are filled in one pass: dsTypes receives only licensed types, while
        /// dsDropdownItems lists every type, licensed or not.
        /// </summary>
        [HttpPost]
        public ActionResult GetNewDataSourceOptionData() {
            var dsTypes = new List<NewDataSourceTypeViewModel>();
            var dsDropdownItems = new List<DropdownItemViewModel>();

            LoadNewDataSourceOptionData(dsTypes, dsDropdownItems);

            return Json(new { dsTypes, dsDropdownItems });
        }

        /// <summary>
        /// Cube, and any type without a case in LoadConnectionMethods, gets an empty list.
        /// </summary>
        [HttpPost]
        public ActionResult GetConnectionMethods(NewDataSourceType newDataSourceType) { return Json(LoadConnectionMethods(newDataSourceType)); }

        [HttpPost]
        public ActionResult GetNavLanguages() { return Json(DataSourceDisplayHelper.GetNavLanguageItems()); }

        [HttpPost]
        public ActionResult GetNavSchemaObjectDropFormats() { return Json(DataSourceDisplayHelper.GetNavSchemaObjectDropFormatItems()); }

        [HttpPost]
        public ActionResult GetSchemaObjectDisplayFormats() { return Json(DataSourceDisplayHelper.GetSchemaObjectDisplayFormatItems()); }

        [HttpPost]
        public ActionResult GetSettingScopes() { return Json(DataSourceSettingsScopesHelper.GetSettingScopeItems()); }

        /// <summary>
        /// Feeds the grid from the shared data sources, passing the request and a name selector to
        /// ToDataRequestResult; without a service client the grid gets an empty list rather than an
        /// error.
        /// </summary>
        [HttpPost]
        public ActionResult DataSourcesGrid(SsWeb.DataRequest request) {
            var dataSources = ReadDataSources();

            return Json(dataSources.ToDataRequestResult(request
                                                            , d => d.Name));
        }

        /// <summary>
        /// All given ids are deleted in one service call.
        /// </summary>
        [HttpPost]
        public ActionResult DeleteDataSources(long[] dataSourceIds) {
            if (TryGetDataSourceServiceClient(out Services.DataSourceServiceClient dataSourceServiceClient)) {
                using (dataSourceServiceClient) {
                    dataSourceServiceClient.DeleteDataSourcesAsAdmin(dataSourceIds);

                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Same rows as DataSourcesGrid but returned as a full list, ordered by name with
        /// OrderByNatural.
        /// </summary>
        [HttpPost]
        public ActionResult GetDataSources() { return Json(ReadDataSources().OrderByNatural(d => d.Name).ToList()); }

        /// <summary>
        /// Builds one grid row per identity, each holding a flag for every shared data source,
        /// keyed by the data source id as a string, e.g. key "12" maps to Id 12 with
        /// CanUseDataSource true. Without a service client the grid gets an empty result.
        /// </summary>
        [HttpPost]
        public ActionResult UserDataSourcePermissionsGrid(SsWeb.DataRequest request) {
            IEnumerable<IdentityViewModel> identities = Enumerable.Empty<IdentityViewModel>();

            if (TryGetDataSourceServiceClient(out Services.DataSourceServiceClient dataSourceServiceClient)) {
                using (dataSourceServiceClient) {
                    // With the Windows identity provider, names are shown as domain\name; the
                    // provider name is compared ignoring case.
                    var useDomain = SessionWrapper.IdentityProvider.Equals("Windows", StringComparison.InvariantCultureIgnoreCase);
                    // Deferred query over the returned data; it is enumerated again for each
                    // identity in the loop below.
                    var dataSources = dataSourceServiceClient.ReadDataSourcesAsAdmin().Where(d => d.Key.IsShared);

                    // ToList is needed: the loop below changes these view models and the result is
                    // enumerated again at the end, and a lazy Select would build fresh, unchanged
                    // objects on each pass.
                    identities = dataSourceServiceClient.ReadIdentities()
                                                        .Select(i => new IdentityViewModel(i))
                                                        .ToList();

                    foreach (var identity in identities) {
                        if (useDomain) {
                            identity.Name = $"{identity.Domain}\\{identity.Name}";
                        }

                        // An identity may use a data source when that source's collection holds an
                        // entry with the same Id and Type. ToDictionary throws ArgumentException
                        // if two shared sources share an id string.
                        var dataSourcePermissions = dataSources.ToDictionary(sds => sds.Key.Id.Value.ToString(),
                                                                             sds => new DataSourcePermission {
                                                                                 Id = sds.Key.Id.Value,
                                                                                 CanUseDataSource = sds.Value.Any(i => i.Id == identity.Id
                                                                                                                       && i.Type == identity.Type)
                                                                             });

                        identity.DataSourcePermissions = dataSourcePermissions;
                    }
                }
            }

            return Json(identities.ToDataRequestResult(request));
        }

        /// <summary>
        /// Applies posted permission flags to the chosen data sources. Only sources that are
        /// shared, have an id and appear in dataSourceIds are touched; each one's current identity
        /// collection is edited by the private overload, and the whole map is written back in one
        /// call.
        /// </summary>
        [HttpPost]
        public ActionResult UpdateUsersDataSourcePermissions(List<IdentityViewModel> identityViewModels, List<long> dataSourceIds) {
            if (TryGetDataSourceServiceClient(out Services.DataSourceServiceClient dataSourceServiceClient)) {
                using (dataSourceServiceClient) {
                    var newUserDataSourceBindings = dataSourceServiceClient.ReadDataSourcesAsAdmin()
                                                                           .Where(d => d.Key.IsShared && d.Key.Id.HasValue
                                                                                       && dataSourceIds.Contains(d.Key.Id.Value))
                                                                           .ToDictionary(d => d.Key.Id.Value,
                                                                                         d => UpdateUsersDataSourcePermissions(
                                                                                                 identityViewModels,
                                                                                                 d));

                    // Each value is the existing collection edited in place, so a chosen source
                    // with no posted changes is still sent, with its members unchanged.
                    dataSourceServiceClient.UpdateDataSourceUsersAsAdmin(newUserDataSourceBindings);

                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        // Privates
        void LoadNewDataSourceOptionData(List<NewDataSourceTypeViewModel> newDataSourceTypes,
            List<DropdownItemViewModel> newDataSourceDropdownItems) {
            // Five types are offered in a fixed order: NavSql, NavSqlWebService, Gp, Warehouse and
            // Cube. Both lists follow this order.
            var navSqlType = new NewDataSourceTypeViewModel(NewDataSourceType.NavSql);
            var bcSqlType = new NewDataSourceTypeViewModel(NewDataSourceType.NavSqlWebService);
            var gpSqlType = new NewDataSourceTypeViewModel(NewDataSourceType.Gp);
            var cubeType = new NewDataSourceTypeViewModel(NewDataSourceType.Cube, true, false);
            var warehouseType = new NewDataSourceTypeViewModel(NewDataSourceType.Warehouse);

            if (SessionWrapper.IsNavLicensed) {
                newDataSourceTypes.Add(navSqlType);
                // ToString("d") writes the enum's numeric value as text, so the dropdown value is
                // a number rather than the member name.
                newDataSourceDropdownItems.Add(new DropdownItemViewModel(navSqlType.DataSourceType.ToString("d"), navSqlType.Caption));
            }
            else {
                // An unlicensed type still appears in the dropdown, built with extra null and true
                // arguments, but is left out of newDataSourceTypes.
                newDataSourceDropdownItems.Add(new DropdownItemViewModel(navSqlType.DataSourceType.ToString("d"), navSqlType.Caption, null,
                                                                                 true));
            }

            if (SessionWrapper.IsBusinessCentralLicensed) {
                newDataSourceTypes.Add(bcSqlType);
                newDataSourceDropdownItems.Add(new DropdownItemViewModel(bcSqlType.DataSourceType.ToString("d"), bcSqlType.Caption));
            }
            else {
                newDataSourceDropdownItems.Add(new DropdownItemViewModel(bcSqlType.DataSourceType.ToString("d"), bcSqlType.Caption, null,
                                                                                 true));
            }

            if (SessionWrapper.IsGpLicensed) {
                newDataSourceTypes.Add(gpSqlType);
                newDataSourceDropdownItems.Add(new DropdownItemViewModel(gpSqlType.DataSourceType.ToString("d"), gpSqlType.Caption));
            }
            else {
                newDataSourceDropdownItems.Add(new DropdownItemViewModel(gpSqlType.DataSourceType.ToString("d"), gpSqlType.Caption, null,
                                                                                 true));
            }

            // One enterprise licence gates both Warehouse and Cube, so the two are always added or
            // marked together.
            if (SessionWrapper.IsEnterpriseLicensed) {
                newDataSourceTypes.Add(warehouseType);
                newDataSourceDropdownItems.Add(new DropdownItemViewModel(warehouseType.DataSourceType.ToString("d"), warehouseType.Caption));

                newDataSourceTypes.Add(cubeType);
                newDataSourceDropdownItems.Add(new DropdownItemViewModel(cubeType.DataSourceType.ToString("d"), cubeType.Caption));
            }
            else {
                newDataSourceDropdownItems.Add(new DropdownItemViewModel(warehouseType.DataSourceType.ToString("d"), warehouseType.Caption,
                                                                                 null, true));

                newDataSourceDropdownItems.Add(new DropdownItemViewModel(cubeType.DataSourceType.ToString("d"), cubeType.Caption, null, true));
            }
        }

        /// <summary>
        /// NavSql and NavSqlWebService each offer four web service methods, and Gp and Warehouse
        /// two each; every other type falls through to an empty list.
        /// </summary>
        List<NewDataSourceConnectionTypeViewModel> LoadConnectionMethods(NewDataSourceType newDataSourceType) {
            var connectionMethods = new List<NewDataSourceConnectionTypeViewModel>();

            switch (newDataSourceType) {
                case NewDataSourceType.NavSql: {
                    connectionMethods.Add(new NewDataSourceConnectionTypeViewModel(NewDataSourceConnectionType.NavSqlWebServiceAccessKey));
                    connectionMethods.Add(new NewDataSourceConnectionTypeViewModel(NewDataSourceConnectionType.NavSqlWebServiceClientCredentials));
                    connectionMethods.Add(new NewDataSourceConnectionTypeViewModel(NewDataSourceConnectionType.NavSqlWebServiceAzureAad));
                    connectionMethods.Add(new NewDataSourceConnectionTypeViewModel(NewDataSourceConnectionType.NavSqlWebServiceCertificate));
                    break;
                }
                case NewDataSourceType.NavSqlWebService: {
                    connectionMethods.Add(new NewDataSourceConnectionTypeViewModel(NewDataSourceConnectionType.NavSqlWebServiceOdBasic));
                    connectionMethods.Add(new NewDataSourceConnectionTypeViewModel(NewDataSourceConnectionType.NavSqlWebServiceOdOAuth));
                    connectionMethods.Add(new NewDataSourceConnectionTypeViewModel(NewDataSourceConnectionType.NavSqlWebServiceOdAccessKey));
                    connectionMethods.Add(new NewDataSourceConnectionTypeViewModel(NewDataSourceConnectionType.NavSqlWebServiceOdClientCredentials));
                    break;
                }
                case NewDataSourceType.Gp: {
                    connectionMethods.Add(new NewDataSourceConnectionTypeViewModel(NewDataSourceConnectionType.GpWindows));
                    connectionMethods.Add(new NewDataSourceConnectionTypeViewModel(NewDataSourceConnectionType.GpSqlServer));
                    break;
                }
                case NewDataSourceType.Warehouse: {
                    connectionMethods.Add(new NewDataSourceConnectionTypeViewModel(NewDataSourceConnectionType.WarehouseSqlServerSql));
                    connectionMethods.Add(new NewDataSourceConnectionTypeViewModel(NewDataSourceConnectionType.WarehouseSqlServerWindows));
                    break;
                }
            }

            return connectionMethods;
        }

        /// <summary>
        /// Starts from NavSql and overwrites it only on a matching case. When a connection method
        /// is required and given, the connection type alone decides, e.g. GpSqlServer gives
        /// GpSqlServerSql whatever newDataSourceType is. Otherwise only Nav, Cube and NavRtc map,
        /// and every other type, including NavSqlWebService, Gp and Warehouse, stays NavSql.
        /// </summary>
        DataSourceType ConvertToDataSourceType(NewDataSourceType newDataSourceType, bool connectionMethodRequired,
            NewDataSourceConnectionType? connectionType) {
            var dst = DataSourceType.NavSql;

            // If connectionMethodRequired is true but connectionType is null, the else branch
            // decides from newDataSourceType instead.
            if (connectionMethodRequired && connectionType != null) {
                switch (connectionType.Value) {
                    case NewDataSourceConnectionType.NavSqlWebServiceAccessKey: {
                        dst = DataSourceType.NavSqlWebServiceAccessKey;
                        break;
                    }
                    case NewDataSourceConnectionType.NavSqlWebServiceAzureAad: {
                        dst = DataSourceType.NavSqlWebServiceAzureAad;
                        break;
                    }
                    case NewDataSourceConnectionType.NavSqlWebServiceCertificate: {
                        dst = DataSourceType.NavSqlWebServiceCertificate;
                        break;
                    }
                    case NewDataSourceConnectionType.NavSqlWebServiceClientCredentials: {
                        dst = DataSourceType.NavSqlWebServiceClientCredentials;
                        break;
                    }
                    case NewDataSourceConnectionType.NavSqlWebServiceOdBasic: {
                        dst = DataSourceType.NavSqlWebServiceOdBasic;
                        break;
                    }
                    case NewDataSourceConnectionType.NavSqlWebServiceOdAccessKey: {
                        dst = DataSourceType.NavSqlWebServiceOdAccessKey;
                        break;
                    }
                    case NewDataSourceConnectionType.NavSqlWebServiceOdOAuth: {
                        dst = DataSourceType.NavSqlWebServiceOdOAuth;
                        break;
                    }
                    case NewDataSourceConnectionType.NavSqlWebServiceOdClientCredentials: {
                        dst = DataSourceType.NavSqlWebServiceOdClientCredentials;
                        break;
                    }
                    case NewDataSourceConnectionType.GpWindows: {
                        dst = DataSourceType.GpSqlServerWindows;
                        break;
                    }
                    case NewDataSourceConnectionType.GpSqlServer: {
                        dst = DataSourceType.GpSqlServerSql;
                        break;
                    }
                    case NewDataSourceConnectionType.WarehouseSqlServerSql: {
                        dst = DataSourceType.WarehouseSqlServerSql;
                        break;
                    }
                    case NewDataSourceConnectionType.WarehouseSqlServerWindows: {
                        dst = DataSourceType.WarehouseSqlServerWindows;
                        break;
                    }
                }
            }
            else {
                switch (newDataSourceType) {
                    case NewDataSourceType.Nav: {
                        dst = DataSourceType.Nav;
                        break;
                    }
                    case NewDataSourceType.Cube: {
                        dst = DataSourceType.CubeSqlServerAnalysisServices;
                        break;
                    }
                    case NewDataSourceType.NavRtc: {
                        dst = DataSourceType.NavRtc;
                        break;
                    }
                }
            }

            return dst;
        }

        /// <summary>
        /// Copies the posted connection fields onto the stored info and asks the service for
        /// database names; nothing is written back to storage. The domain comes from the session,
        /// not from the form.
        /// </summary>
        string[] ReadNavSqlDatabases(NavSqlDataSourceInfo info, NavSqlDataSourceViewModel model, Services.DataSourceServiceClient client,
            bool readAppDatabases) {
            info.AuthenticationType = model.AuthenticationType;
            info.Server = model.Server;
            info.Domain = SessionWrapper.Domain;
            info.UserId = model.UserId;

            // A blank password keeps the stored one, so an edit form can leave the password empty
            // and still connect.
            if (!string.IsNullOrWhiteSpace(model.Password)) {
                info.Password = model.Password;
            }

            // Multitenant app server settings are copied only when app databases are requested,
            // and the same flag is passed on to ReadDatabases.
            if (readAppDatabases) {
                info.MultitenantAppServer = model.MultitenantServer;
                info.MultitenantAppAuthenticationType = model.MultitenantAuthenticationType;
                info.MultitenantAppDomain = SessionWrapper.Domain;
                info.MultitenantAppUserId = model.MultitenantUserId;

                if (!string.IsNullOrWhiteSpace(model.MultitenantPassword)) {
                    info.MultitenantAppPassword = model.MultitenantPassword;
                }
            }

            return client.ReadDatabases(info.ToSettings(false), readAppDatabases);
        }

        /// <summary>
        /// Follows the NavSql helper, but with a Windows authentication flag, no domain and no app
        /// databases; the blank-password rule applies the same way.
        /// </summary>
        string[] ReadGpDatabases(GpDataSourceInfo info, GpDataSourceViewModel model, Services.DataSourceServiceClient client) {
            info.WindowsAuthentication = model.WindowsAuthentication;
            info.Server = model.Server;
            info.UserId = model.UserId;

            if (!string.IsNullOrWhiteSpace(model.Password)) {
                info.Password = model.Password;
            }

            return client.ReadDatabases(info.ToSettings(false), false);
        }

        /// <summary>
        /// Same steps as the Gp helper, applied to warehouse info.
        /// </summary>
        string[] ReadWarehouseDatabases(WarehouseDataSourceInfo info, WarehouseDataSourceViewModel model, Services.DataSourceServiceClient client) {
            info.WindowsAuthentication = model.WindowsAuthentication;
            info.Server = model.Server;
            info.UserId = model.UserId;

            if (!string.IsNullOrWhiteSpace(model.Password)) {
                info.Password = model.Password;
            }

            return client.ReadDatabases(info.ToSettings(false), false);
        }

        /// <summary>
        /// Unlike the NavSql helper, the domain here is taken from the posted model rather than
        /// from the session.
        /// </summary>
        string[] ReadCubeDatabases(CubeDataSourceInfo info, CubeDataSourceViewModel model, Services.DataSourceServiceClient client) {
            info.AuthenticationType = model.AuthenticationType;
            info.Server = model.Server;
            info.UserId = model.UserId;
            info.Domain = model.Domain;

            if (!string.IsNullOrWhiteSpace(model.Password)) {
                info.Password = model.Password;
            }

            return client.ReadDatabases(info.ToSettings(false), false);
        }

        /// <summary>
        /// Builds list rows for every shared data source: id, name, type and a translated type
        /// label. Returns an empty list when no service client is obtained.
        /// </summary>
        List<DataSourceViewModel> ReadDataSources() {
            var dataSourceViewModels = new List<DataSourceViewModel>();

            if (TryGetDataSourceServiceClient(out Services.DataSourceServiceClient dataSourceServiceClient)) {
                using (dataSourceServiceClient) {
                    var sharedDataSources = dataSourceServiceClient.ReadDataSourcesAsAdmin().Where(d => d.Key.IsShared);

                    foreach (var dataSource in sharedDataSources) {
                        // isEim is true only for NavSqlWebServiceClientCredentials whose stored
                        // AuthenticationType setting equals the name of AccessControlService, and
                        // it selects the label GetTranslatedValue returns. Because &&
                        // short-circuits, the AuthenticationType setting is read only for that one
                        // type.
                        var isEim = dataSource.Key.Type == DataSourceType.NavSqlWebServiceClientCredentials && 
                                    dataSource.Key.Settings["AuthenticationType"].Value ==
                                    NavWebServiceAuthenticationType.AccessControlService.ToString();

                        var dsvm = new DataSourceViewModel {
                            Id = dataSource.Key.Id.Value,
                            Name = dataSource.Key.Name,
                            Type = dataSource.Key.Type,
                            TypeDescription = dataSource.Key.Type.GetTranslatedValue(isEim)
                        };

                        dataSourceViewModels.Add(dsvm);
                    }
                }
            }

            return dataSourceViewModels;
        }

        /// <summary>
        /// Edits this data source's identity collection in place and returns that same instance.
        /// For each posted identity that has a flag under this source's id as a string (0 if the id
        /// is null), an entry is matched by Uuid and Type. A true flag adds a User-level identity
        /// holding only Type and Uuid when none matches; a false flag removes the first match.
        /// Identities without a flag for this source are left as they are.
        /// </summary>
        SsModels.IdentityCollection UpdateUsersDataSourcePermissions(List<IdentityViewModel> identityViewModels, KeyValuePair<SsModels.DataSourceSettings, SsModels.IdentityCollection> dataSource) {
            var dataSourceIdentityCollection = dataSource.Value;

            identityViewModels.ForEach(u => {
                                           if (u.DataSourcePermissions.TryGetValue(dataSource.Key.Id
                                                                                             .GetValueOrDefault()
                                                                                             .ToString(),
                                                                                   out var permission)) {
                                               // Because of this lookup, posting the same identity
                                               // twice, or an identity that is already present,
                                               // adds no second entry.
                                               var existingIdentity = dataSourceIdentityCollection.FirstOrDefault(i
                                                                                                                      => i.Uuid == u.Uuid
                                                                                                                         && i.Type == u.Type);

                                               if (permission.CanUseDataSource) {
                                                   if (existingIdentity == null) {
                                                       dataSourceIdentityCollection.Add(new SsModels.Identity(null,
                                                                                                              null,
                                                                                                              null,
                                                                                                              SsModels.SecurityLevel
                                                                                                                      .User,
                                                                                                              false,
                                                                                                              u.Type,
                                                                                                              null,
                                                                                                              null,
                                                                                                              default(bool?),
                                                                                                              default(Guid?),
                                                                                                              null,
                                                                                                              null,
                                                                                                              u.Uuid));
                                                   }
                                               }
                                               else {
                                                   if (existingIdentity != null) {
                                                       dataSourceIdentityCollection.Remove(existingIdentity);
                                                   }
                                               }
                                           }
                                       });

            return dataSourceIdentityCollection;
        }
    }
}
