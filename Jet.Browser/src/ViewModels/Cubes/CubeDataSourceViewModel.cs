/*
 * Supplies the company list for a cube data source without querying anything: it builds exactly
 * one schema set, named after the data source itself, and forwards that set's busy notifications
 * to this view model.
 */
using System.Collections.Generic;
using System.Reflection;
using Telrirex.Data.Shared.Cubes;

namespace Telrirex.Browser.ViewModels.Cubes
{
    [Obfuscation(Exclude = true)]
    class CubeDataSourceViewModel : DataSourceViewModel
    {
        public CubeDataSourceViewModel(CubeDataSourceInfo cubeDataSourceInfo) : base(cubeDataSourceInfo)
        {
        }

        protected override IEnumerable<SchemaSetViewModel> GetCompanies()
        {
            // The finally block clears the busy flag even if the cast or the constructor throws.
            OnIsBusy(true);

            try
            {
                var companyModel = new CubeSchemaSetViewModel((CubeDataSourceInfo)Info, Info.Name);
                companyModel.IsBusy += Company_IsBusy;
                return new SchemaSetViewModel[] { companyModel };
            }
            finally
            {
                OnIsBusy(false);
            }
        }
    }
}
