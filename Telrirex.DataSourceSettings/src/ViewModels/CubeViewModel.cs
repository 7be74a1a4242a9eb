using System.Collections.Generic;
using System.Reflection;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Data.Shared.Cubes;

namespace Telrirex.DataSourceSettings.ViewModels
{
    /// <summary>
    /// The settings of an OLAP cube source: general, connection (server and database),
    /// authentication and drill-down pages.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class CubeViewModel : DataSourceViewModel
    {
        public new CubeDataSourceInfo Info => (CubeDataSourceInfo)base.Info;

        public CubeViewModel(CubeDataSourceInfo info)
            : base(info)
        {
        }

        protected override IEnumerable<IPageViewModel> GetPages()
        {
            return new List<IPageViewModel>
            {
                new GeneralViewModel(Info, StringResources.GeneralDataSourcesHeader, StringResources.GeneralCaption),
                new ServerDatabaseConnectionViewModel(Info, GetDatabases, StringResources.ConnectionHeader, StringResources.ConnectionCaption),
                new CubeAuthenticationViewModel(Info, StringResources.AuthenticationHeader, StringResources.AuthenticationCaption),
                new CubeDrilldownViewModel(Info, StringResources.DrilldownCaption, StringResources.DrilldownCaption)
            };
        }

        /// <summary>
        /// The catalogs (databases) of the configured Analysis Services server, signed in as the
        /// authentication page says.
        /// </summary>
        private IEnumerable<string> GetDatabases()
        {
            return DatabaseUtility.GetCubeDatabases(Info.Server.Value, Info.AuthenticationType.Value == CubeAuthenticationType.WindowsCurrentUser,
                Info.Domain.Value, Info.UserId.Value, Info.Password.Value);
        }
    }
}
