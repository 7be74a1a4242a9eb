/*
 * Carries a data source's editable fields between MVC views and the stored DataSourceInfo. The
 * static Create factory picks a type-specific subclass from the info's Type and casts the info to
 * the matching info class. The internal constructor copies the common fields and loads the setting
 * scopes. On save, UpdateDataSource runs six virtual Update steps in a fixed order; in the base
 * class, only the display flags and the settings scopes are written back. The object constructor
 * and ToModel convert to and from the lighter DataSourceModel, which holds only Id, Name and Type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Cubes;
using Telrirex.Data.Shared.Nav;
using PririNor.Web.Areas.DataSources.Helpers;
using PririNor.Web.Areas.Accounts.Models;
using PririNor.Web.Areas.DataSources.Models.Ado;
using PririNor.Web.Areas.DataSources.Models.Cubes;
using PririNor.Web.Areas.DataSources.Models.Nav;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Web.Areas.DataSources.Models
{
    [Obfuscation(Exclude = true)]
    public class DataSourceViewModel
    {
        /// <summary>
        /// Backing list for Users, created on first read so that Users never returns null.
        /// </summary>
        private List<IdentityViewModel> myUsers;

        public long? Id { get; set; }

        public string Name { get; set; }

        public DataSourceType Type { get; set; }

        public string TypeDescription { get; set; }

        public long[] UserIds { get; set; }

        /// <summary>
        /// There is no setter, so callers fill this list through the returned instance, as the
        /// internal constructor does with AddRange.
        /// </summary>
        public List<IdentityViewModel> Users
        {
            get { return myUsers ?? (myUsers = new List<IdentityViewModel>()); }
        }

        /// <summary>
        /// Only the internal constructor assigns this, from the info; every other construction path
        /// leaves it false.
        /// </summary>
        public bool IsShared { get; private set; }

        public string DefaultDomain { get; set; }

        public string Database { get; set; }

        public string Server { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public bool PasswordIsSet { get; set; }

        public string DefaultCompany { get; set; }

        public bool DisplayEmptyTables { get; set; }

        public bool DisplayRecordCount { get; set; }

        public int CommandTimeout { get; set; }

        public bool UseNoLockHint { get; set; }

        public bool BlankFilterMatchesNull { get; set; }

        public IEnumerable<SettingScopeViewModel> Settings { get; set; }

        public bool IsNavDataSource { get; set; }

        public bool IsGpDataSource { get; set; }

        public bool IsBusinessCentralDataSource { get; set; }


        public DataSourceViewModel()
        {
        }

        /// <summary>
        /// Takes an object, throws ArgumentNullException on null and ArgumentException when the
        /// value isn't a DataSourceModel. It copies only Id, Name and Type and leaves every other
        /// field at its default.
        /// </summary>
        public DataSourceViewModel(object dataSourceModel)
        {
            if (dataSourceModel == null)
                throw new ArgumentNullException("dataSourceModel");

            var model = dataSourceModel as DataSourceModel;
            if (model == null)
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(DataSourceModel), dataSourceModel.GetType()));

            Id = model.Id;
            Name = model.Name;
            Type = model.Type;
        }

        /// <summary>
        /// The users argument must not be null, because ToList is called on it. Password is set to
        /// an empty string rather than read from the info.
        /// </summary>
        internal DataSourceViewModel(DataSourceInfo dataSourceInfo, IEnumerable<IdentityViewModel> users)
        {
            if (dataSourceInfo == null)
                throw new ArgumentNullException("dataSourceInfo");

            Id = dataSourceInfo.Id;
            Name = dataSourceInfo.Name;
            Type = dataSourceInfo.Type;
            Password = string.Empty;
            TypeDescription = dataSourceInfo.Type.GetTranslatedValue();

            Users.AddRange(users.ToList());

            IsShared = dataSourceInfo.IsShared;
            // The info exposes these flags as setting wrappers that are cast to bool here;
            // UpdateDisplayInfo writes them back through their Value property.
            DisplayEmptyTables = (bool) dataSourceInfo.DisplayEmptyTables;
            DisplayRecordCount = (bool) dataSourceInfo.DisplayRecordCount;
            IsBusinessCentralDataSource = dataSourceInfo.IsBusinessCentralDataSource;
            IsNavDataSource = dataSourceInfo.IsNavDataSource;
            IsGpDataSource = dataSourceInfo.IsGpDataSource;

            DefaultCompany = (string) dataSourceInfo.DefaultCompany;

            // This runs inside the base constructor, so any field that a subclass constructor sets
            // afterwards is still unassigned when LoadScopes receives this instance.
            Settings = DataSourceSettingsScopesHelper.LoadScopes(this, dataSourceInfo);

        }

        /// <summary>
        /// Empty in the base class; because it is virtual, a subclass can override it to write its
        /// own fields into the info, and UpdateDataSource will pick that up.
        /// </summary>
        internal virtual void UpdateAuthenticationInfo(DataSourceInfo dataSourceInfo)
        {
        }

        internal virtual void UpdateConnectionInfo(DataSourceInfo dataSourceInfo)
        {
        }

        /// <summary>
        /// Copies the two display flags from the view model into the info's setting values; a null
        /// info throws.
        /// </summary>
        internal virtual void UpdateDisplayInfo(DataSourceInfo dataSourceInfo)
        {
            if(dataSourceInfo == null)
                throw new ArgumentNullException("dataSourceInfo");
            
            dataSourceInfo.DisplayEmptyTables.Value = DisplayEmptyTables;
            dataSourceInfo.DisplayRecordCount.Value = DisplayRecordCount;
        }

        internal virtual void UpdateDrilldownInfo(DataSourceInfo dataSourceInfo)
        {
        }

        internal virtual void UpdateWebServiceInfo(DataSourceInfo dataSourceInfo)
        {
        }

        /// <summary>
        /// Settings stays null on an instance made with the parameterless constructor unless
        /// something assigns it before this call.
        /// </summary>
        internal virtual void UpdateSettingsInfo(DataSourceInfo dataSourceInfo)
        {
            DataSourceSettingsScopesHelper.UpdateScopes(Settings, dataSourceInfo);
        }

        /// <summary>
        /// Runs the steps in this order: authentication, connection, display, drilldown, web
        /// service, settings. Settings runs last, so if a scope writes a value that an earlier step
        /// also wrote, the scope's value is the one that remains.
        /// </summary>
        internal virtual void UpdateDataSource(DataSourceInfo dataSourceInfo)
        {
            if(dataSourceInfo == null)
                throw new ArgumentNullException("dataSourceInfo");
            
            UpdateAuthenticationInfo(dataSourceInfo);
            UpdateConnectionInfo(dataSourceInfo);
            UpdateDisplayInfo(dataSourceInfo);
            UpdateDrilldownInfo(dataSourceInfo);
            UpdateWebServiceInfo(dataSourceInfo);
            UpdateSettingsInfo(dataSourceInfo);
        }

        internal DataSourceModel ToModel()
        {
            return new DataSourceModel(Id, Name, Type);
        }

        internal void UpdateDomainSetting(SettingValue<string> domainSetting,
            SettingValue<string> userNameSetting, string defaultDomain)
        {
            if (domainSetting == null)
                throw new ArgumentNullException("domainSetting");
            if (userNameSetting == null)
                throw new ArgumentNullException("userNameSetting");
            if (defaultDomain == null)
                throw new ArgumentNullException("defaultDomain");

            if (!string.IsNullOrEmpty(domainSetting.Value))
            {
                if (!domainSetting.Value.IsEquivalentTo(defaultDomain))
                {
                    userNameSetting.Value = domainSetting.Value + @"\" + userNameSetting.Value;
                }
                domainSetting.Value = string.Empty;
            }
        }

        /// <summary>
        /// Each cast assumes that the info's runtime class matches its Type; if it doesn't, the
        /// cast throws InvalidCastException. Types not listed throw InvalidOperationException.
        /// </summary>
        internal static DataSourceViewModel Create(DataSourceInfo dataSourceInfo, IEnumerable<IdentityViewModel> users)
        {
            if (dataSourceInfo == null)
                throw new ArgumentNullException("dataSourceInfo");

            switch (dataSourceInfo.Type)
            {
                // These four types share the NAV SQL view model.
                case DataSourceType.Nav2009:
                case DataSourceType.Nav2013V1:
                case DataSourceType.DynamicsSaasSql:
                case DataSourceType.DynamicsSaasSqlMulti:
                    return new NavSqlDataSourceViewModel((NavSqlDataSourceInfo) dataSourceInfo, users);

                case DataSourceType.NavisionWebService:
                case DataSourceType.DynamicsSaasWebService:
                case DataSourceType.DynamicsEveryWebService:
                    return new NavWebServiceDataSourceViewModel((NavWebServiceDataSourceInfo) dataSourceInfo, users);

                case DataSourceType.Gp2010:
                    return new GpDataSourceViewModel((GpDataSourceInfo) dataSourceInfo, users);

                case DataSourceType.DataServerNavSql:
                    return new NavRemoteDataServiceDataSourceViewModel((NavRemoteServiceDataSourceInfo) dataSourceInfo, users);

                case DataSourceType.DataServerGpSql:
                    return new GpRemoteDataServiceDataSourceViewModel((GpRemoteServiceDataSourceInfo) dataSourceInfo, users);

                case DataSourceType.WarehouseV1:
                    return new WarehouseDataSourceViewModel((WarehouseDataSourceInfo) dataSourceInfo, users);

                case DataSourceType.DataServerWarehouseSql:
                    return new WarehouseRemoteDataServiceDataSourceViewModel((WarehouseRemoteServiceDataSourceInfo)dataSourceInfo, users);

                case DataSourceType.CubeV1:
                    return new CubeDataSourceViewModel((CubeDataSourceInfo) dataSourceInfo, users);
                default:
                    throw new InvalidOperationException(string.Format("DataSourceType {0} not supported", dataSourceInfo.Type));
            }
        }

        /// <summary>
        /// Compares propertyName using IsEquivalentTo and returns an empty string for names it
        /// doesn't know. A null or empty name throws. Being virtual, a subclass can add captions
        /// for its own properties.
        /// </summary>
        internal virtual string GetPropertyCaption(string propertyName, DataSourceInfo info)
        {
            if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");

            if (propertyName.IsEquivalentTo("DefaultCompany")) return StringResources.DefaultCompanyPropertyCaption;
            if (propertyName.IsEquivalentTo("DisplayEmptyTables")) return StringResources.DisplayEmptyTablesPropertyCaption;
            if (propertyName.IsEquivalentTo("DisplayRecordCount")) return StringResources.DisplayRecordCountPropertyCaption;
            if (propertyName.IsEquivalentTo("DisplayFavorites")) return StringResources.DisplayFavoritesPropertyCaption;
            if (propertyName.IsEquivalentTo("BlankFilterMatchesNull")) return StringResources.BlankFiltersMatchNullValuesPropertyCaption;

            return string.Empty;
        }
    }
}
