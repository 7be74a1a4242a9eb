/*
 * Loads a cube data source's tables as view models sorted by display name, opening the source by
 * name only for the load and raising busy around it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Telrirex.Analytics;
using Telrirex.Data;
using Telrirex.Data.Shared.Cubes;
using Telrirex.Framework;
using Telrirex.Services.Client;
using TalbeTia.UI;

namespace Telrirex.Browser.ViewModels.Cubes
{
    [Obfuscation(Exclude = true)]
    class CubeSchemaSetViewModel : SchemaSetViewModel
    {        
        public CubeSchemaSetViewModel(CubeDataSourceInfo info, string name):
            base(info, name)
        {
        }

        protected override List<TableViewModel> GetTables() 
        {
            OnIsBusy(true);

            ITelrirexDataSource dataSource = null;
            try
            {
                dataSource = DataSourceManager.Instance.OpenDataSource(Info.Name);

                // A table is kept when empty tables are shown, when it is a view, or when its
                // record count is nonzero; a null count defaults to 1, so tables of unknown size
                // stay listed.
                var models = (from table in dataSource.Schema.Tables
                              where Info.DisplayEmptyTables == true || table.IsView == true || table.RecordCount.GetValueOrDefault(1) != 0
                              orderby table.DisplayName
                              select new CubeViewModel(table, Info.Name, Name)).ToList<TableViewModel>();

                // Hooks each model's change and busy events to this set's handlers.
                models.ForEach(table => { table.PropertyChanged += Table_PropertyChanged; table.IsBusy += Table_IsBusy; });
                TablesLoaded = true;
                return models;
            }
            catch
            {
                // Any failure yields an empty list and leaves TablesLoaded unset.
                return new List<TableViewModel>();
            }
            finally
            {
                // Runs after success or failure; dataSource is still null if opening threw.
                if (dataSource != null)
                    dataSource.Close();

                OnIsBusy(false);
            }
        }
     }
}
