/*
 * Exposes a cube data source's pivot table drilldown limit to a settings page as a single
 * SettingViewModel. The wrapper is built on first read from the current value and its scope, and
 * it writes every change back to the CubeDataSourceInfo passed to the constructor.
 */
namespace Telrirex.DataSourceSettings.ViewModels
{
    using System.Reflection;

    using Telrirex.Data.Shared.Cubes;
    using GartaDex;

    /// <summary>
    /// The CubeDrilldownViewModel.
    /// </summary>
    [Obfuscation(Exclude = true)]
    class CubeDrilldownViewModel : PageViewModel
    {
        #region Properties

        CubeDataSourceInfo Info { get; set; }

        SettingViewModel<int> myPivotTableDrilldownLimit;
        
        public SettingViewModel<int> PivotTableDrilldownLimit
        {
            get
            {
                if (myPivotTableDrilldownLimit == null)
                {
                    myPivotTableDrilldownLimit = new SettingViewModel<int>()
                    {
                        Value = Info.PivotTableDrilldownLimit.Value,
                        IsShared = Info.PivotTableDrilldownLimit.Scope == SettingScope.Shared
                    };

                    // The wrapper is cached in its field, so this handler is attached only once
                    // and writes straight into Info.
                    myPivotTableDrilldownLimit.ValueChanging += (sender, e) =>
	                    {
                            Info.PivotTableDrilldownLimit.Value = e.Value;
                        };
                }

                return myPivotTableDrilldownLimit;
            }
        }

        #endregion

        #region Construction

        public CubeDrilldownViewModel(CubeDataSourceInfo info, string header, string caption)
            : base(header, caption)
        {
            Info = info;
        }

        #endregion
    }
}
