/*
 * Builds the settings pages for the SQL Server warehouse source and keeps the Connection page's
 * database list in step with the credentials. GetPages stores the Authentication and Connection
 * pages in properties, gives the Connection page GetDatabases as a callback, and subscribes to the
 * Windows authentication, user name and password settings. A change to the Value of any of those
 * settings sets ReloadDatabases on the Connection page.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Telrirex.Data.Shared.Ado;
using GartaDex;
using GartaDex.Resources;
using Microsoft.Data.SqlClient;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class WarehouseViewModel : DataSourceViewModel
    {
        #region Properties

        public WarehouseDataSourceInfo Info
        {
            get { return (WarehouseDataSourceInfo)base.Info; }
        }

        /// <summary>
        /// Assigned by GetPages; the property change handler depends on it.
        /// </summary>
        private ServerDatabaseConnectionViewModel ConnectionViewModel { get; set; }

        private AuthenticationViewModel AuthenticationViewModel { get; set; }
        /// <summary>
        /// Window that is passed through to the Advanced page.
        /// </summary>
        private Window Owner { get; set; } = null!;

        #endregion

        #region Constructor

        public WarehouseViewModel(WarehouseDataSourceInfo info, Window owner)
            : base(info)
        {
            Owner = owner;
        }

        #endregion

        #region DataSourceViewModel Overrides

        protected override IEnumerable<IPageViewModel> GetPages()
        {
            // The Connection page is created before the handlers are attached, because the handler
            // dereferences ConnectionViewModel as soon as an authentication value changes.
            ConnectionViewModel = new ServerDatabaseConnectionViewModel(Info,
                                                                        GetDatabases,
                                                                        StringResources.ConnectionHeader,
                                                                        StringResources.ConnectionCaption);

            AuthenticationViewModel = new AuthenticationViewModel(Info,
                                                                  StringResources.AuthenticationHeader,
                                                                  StringResources.AuthenticationCaption,
                                                                  true);

            // Each call to GetPages creates new pages and attaches the handler to the settings of
            // the new Authentication page.
            AuthenticationViewModel.WindowsAuthentication.PropertyChanged += WarehouseAuthenticationViewModel_PropertyChanged;
            AuthenticationViewModel.UserName.PropertyChanged += WarehouseAuthenticationViewModel_PropertyChanged;
            AuthenticationViewModel.Password.PropertyChanged += WarehouseAuthenticationViewModel_PropertyChanged;
            return
                new List<IPageViewModel>
                {
                    new GeneralViewModel(Info, StringResources.GeneralDataSourcesHeader, StringResources.GeneralCaption),
                    AuthenticationViewModel,
                    ConnectionViewModel,
                    new AdoDisplayViewModel(Info, StringResources.DisplayHeader, StringResources.DisplayCaption),
                    new AdoAdvancedViewModel(Info, StringResources.AdvancedDataSourcesSettingsHeader, StringResources.AdvancedCaption, false, false, Owner)

                };
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Queries the server named in Info using its current authentication settings and returns a
        /// new list on each call.
        /// </summary>
        private IEnumerable<string> GetDatabases()
        {
            var databases = new List<string>();

            // A SqlException leaves the list empty, so a wrong server or bad credentials yield no
            // databases instead of an error; any other exception propagates. The wait cursor is
            // shown only while the query runs.
            try
            {
                using (new WpfWaitCursor())
                {
                    databases.AddRange(DatabaseUtility.GetSqlDatabases(Info.Server,
                        Info.WindowsAuthentication,
                        Info.UserId,
                        Info.Password.Value!,
                        (SqlAuthenticationMethod)Info.SqlAuthenticationMethodType));
                }
            }
            catch (SqlException)
            {
                // Ignore this error, just return an empty list
            }

            return databases;
        }


        private void WarehouseAuthenticationViewModel_PropertyChanged(object sender,
                                        System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to a setting's Value count, and other notifications from these settings
            // are ignored. Setting the flag marks the list as stale rather than querying the
            // server right away.
            if (e.PropertyName == "Value")
            {
                ConnectionViewModel.ReloadDatabases = true;
            }
        }
        #endregion
    }

}
