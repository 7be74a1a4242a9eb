using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TalbeTia.UI.ViewModels;
using Telrirex.Configuration.Console.Resources;
using GartaDex;

namespace Telrirex.Configuration.Console.ViewModels
{
    /// <summary>
    /// The view model for the data source users manager page.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class DataSourceUsersManagerViewModel : PageViewModel
    {
        /// <summary>
        /// Gets the data sources available.
        /// </summary>
        public IEnumerable<DataSourceViewModel> DataSources { get; private set; }

        /// <summary>
        /// Gets the data source user map.  This will update if the refresh property is set to true when the getter is called.
        /// </summary>
        public IEnumerable<DataSourceUserPairingsViewModel> DataSourceUserMap
        {
            get
            {
                // The map is rebuilt only when it is asked for after Reset sets RefreshMap. Until
                // then, check boxes keep the user state they read when they were built.
                if (RefreshMap || myDataSourceUserMap == null)
                {
                    myDataSourceUserMap = CreateDataSourceUserPairings(Users ?? Enumerable.Empty<UserViewModel>(), DataSources ?? Enumerable.Empty<DataSourceViewModel>());
                    RefreshMap = false;
                }
                return myDataSourceUserMap;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are data sources that can be mapped to users.
        /// </summary>
        public bool HasDataSources
        {
            // DataSources is still null when Reset was never able to assign it because the
            // connection was invalid; there are then no data sources.
            get { return DataSources != null && DataSources.Any(); }
        }

        /// <summary>
        /// Gets a value indicating whether the page is enabled.
        /// </summary>
        public override bool IsEnabled
        {
            // Enablement always follows the service connection; values set through the setter are
            // dropped.
            get { return ConfigurationConsoleViewModel.DataSourceServiceConnectionIsValid; }
            set { }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the data source map should be refreshed.
        /// </summary>
        public bool RefreshMap { get; set; }

        /// <summary>
        /// Gets the display view model.
        /// </summary>
        public DisplayViewModel Display { get; private set; }

        /// <summary>
        /// The backing field for the DataSourceUserMap.
        /// </summary>
        private IEnumerable<DataSourceUserPairingsViewModel> myDataSourceUserMap;

        /// <summary>
        /// Gets the name of the ribbon template.
        /// </summary>
        public override string RibbonTemplateName
        {
            get { return "DataSourceUsersRibbonTemplate"; }
        }

        /// <summary>
        /// Gets or sets all the users.
        /// </summary>
        private IEnumerable<UserViewModel> Users { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceUsersManagerViewModel"/> class.
        /// </summary>
        /// <param name="allUsers">All users.</param>
        /// <param name="dataSources">The data sources.</param>
        /// <param name="display">The display.</param>
        public DataSourceUsersManagerViewModel(IEnumerable<UserViewModel> allUsers, IEnumerable<DataSourceViewModel> dataSources, DisplayViewModel display)
            : base(ConsoleResources.DataSourceUserMapCaption, ConsoleResources.DataSourceUsersManagerToolTip, ConsoleResources.DataSourceUserMapCaption, ConsoleResources.DataSourceUsersManagerToolTip)
        {
            Reset(allUsers, dataSources, display);
        }

        /// <summary>
        /// Resets the specified view model.
        /// </summary>
        /// <param name="allUsers">All users.</param>
        /// <param name="dataSources">The data sources.</param>
        /// <param name="display">The display.</param>
        public void Reset(IEnumerable<UserViewModel> allUsers, IEnumerable<DataSourceViewModel> dataSources, DisplayViewModel display)
        {
            TelrirexLogger.Instance.Log();
            // IsEnabled is raised even when the connection is invalid, and in that case the
            // earlier users and data sources are kept.
            OnPropertyChanged("IsEnabled");
            if (ConfigurationConsoleViewModel.DataSourceServiceConnectionIsValid)
            {
                Users = allUsers;
                DataSources = dataSources;
                Display = display;
                RefreshMap = true;
            }
        }

        /// <summary>
        /// Creates the user map.
        /// </summary>
        /// <param name="users">All users.</param>
        /// <param name="dataSources">Data sources.</param>
        /// <returns>A data source user map.</returns>
        private IEnumerable<DataSourceUserPairingsViewModel> CreateDataSourceUserPairings(IEnumerable<UserViewModel> users, IEnumerable<DataSourceViewModel> dataSources)
        {
            TelrirexLogger.Instance.Log();

            // ToList runs the queries at once, so each pairing is created a single time.
            // Re-enumerating the map does not rebuild the check boxes or lose their state.
            return users.Select(user => new { user, pairings = dataSources.Select(dataSource => new DataSourceUserPairingViewModel(user, dataSource)).ToList() })
                        .Select(a => new DataSourceUserPairingsViewModel(a.user, a.pairings))
                        .ToList();
        }
    }
}
