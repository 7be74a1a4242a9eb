using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using GartaDex.Resources;
using Microsoft.AnalysisServices.AdomdClient;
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
        /// The catalogs (databases) of the configured Analysis Services server.
        /// </summary>
        private IEnumerable<string> GetDatabases()
        {
            using (var connection = new AdomdConnection("Data Source=" + Info.Server.Value))
            {
                connection.Open();
                return connection.GetSchemaDataSet("DBSCHEMA_CATALOGS", null).Tables[0].Rows
                    .Cast<DataRow>().Select(row => (string)row["CATALOG_NAME"]).ToList();
            }
        }
    }
}
