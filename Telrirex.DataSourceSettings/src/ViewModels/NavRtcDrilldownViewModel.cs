/*
 * Keeps a drilldown type choice in step with the drilldown sub-view model shown for it. Changing
 * DrilldownType writes the type into Info and rebuilds DrilldownViewModel through
 * SetDrilldownViewModel. The DrilldownViewModel setter raises PropertyChanged, so the bound view
 * swaps. When ProductManager reports IsTelrirexFinancials, the constructor forces the web-client
 * type and marks the setting shared before the first sub-view model is built.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class NavRtcDrilldownViewModel : PageViewModel
    {
        public SettingViewModel<NavDrilldownType> DrilldownType
        {
            get
            {
                if (myDrilldownType == null)
                {
                    myDrilldownType = new SettingViewModel<NavDrilldownType>
                    {
                        Value = Info.DrilldownType.Value,
                        IsShared = Info.DrilldownType.Scope == SettingScope.Jcm
                    };
                    // The type is written to Info before SetDrilldownViewModel runs, because that
                    // method switches on Info.DrilldownType.Value and not on this setting.
                    myDrilldownType.ValueChanging += (sender, e) =>
                    {
                        Info.DrilldownType.Value = e.Value;
                        SetDrilldownViewModel();
                    };
                }
                return myDrilldownType;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Cannot happen")]
        public DrilldownViewModel DrilldownViewModel
        {
            get => myDrilldownViewModel;
            set
            {
                if (myDrilldownViewModel != value)
                {
                    myDrilldownViewModel = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True for both a real and a simulated express product.
        /// </summary>
        public bool IsExpress => ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress;

        /// <summary>
        /// True only when Info is a Nav data source and is not a web-service source using UserName
        /// authentication. A Nav source that is not a web service makes the cast yield null, so the
        /// drilldown stays visible.
        /// </summary>
        public bool IsRtcDrilldownVisible =>
            !(!Info.IsNavDataSource || (Info as NavWebServiceDataSourceInfo)?.AuthenticationType.Value == NavWebServiceAuthenticationType.UserName);

        private NavRtcDataSourceInfo Info { get; }


        public NavRtcDrilldownViewModel(NavRtcDataSourceInfo info, string header, string caption) : base(header, caption)
        {
            Info = info;
            // Info.DrilldownType is assigned directly, so no ValueChanging handler runs. The
            // DrilldownType setting created on the next line is seeded from this already forced
            // value.
            if (ProductManager.Instance.IsTelrirexFinancials)
            {
                Info.DrilldownType = NavDrilldownType.WebClient;
                DrilldownType.IsShared = true;
            }
            // Runs last so that the first sub-view model matches the type, including a forced one.
            SetDrilldownViewModel();
        }


        private void SetDrilldownViewModel()
        {
            // A type other than these three leaves DrilldownViewModel unchanged, which means null
            // on the first call.
            switch (Info.DrilldownType.Value)
            {
                case NavDrilldownType.Grid:
                    DrilldownViewModel = new DrilldownViewModel(Info);
                    break;
                case NavDrilldownType.RoleTailoredClient:
                    DrilldownViewModel = new RoleTailoredClientDrilldownViewModel(Info);
                    break;
                case NavDrilldownType.WebClient:
                    // Remote-service sources get the plain DrilldownViewModel even for the
                    // web-client type. All other sources get a WebClientDrilldownViewModel.
                    DrilldownViewModel = Info is NavRemoteServiceDataSourceInfo ? new DrilldownViewModel(Info) : (DrilldownViewModel)new WebClientDrilldownViewModel(Info);
                    break;
            }
        }


        private DrilldownViewModel myDrilldownViewModel;
        private SettingViewModel<NavDrilldownType> myDrilldownType;
    }
}
