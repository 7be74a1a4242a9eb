using System;
using System.Windows.Interop;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Drilldown.ViewModels;
using Telrirex.Framework;
using TalbeTia.UI.Windows;

namespace Telrirex.Drilldown.Views
{
    /// <summary>
    /// Shows the drilldown tabs of one DrilldownWindowViewModel; it runs on its own UI thread, so
    /// calls from other threads are marshalled to its dispatcher.
    /// </summary>
    internal partial class DrilldownWindow : JetWindow
    {
        public DrilldownWindow(DrilldownWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            UpdateOwner();
            Closed += (sender, e) => viewModel.Dispose();
        }

        public DrilldownWindowViewModel ViewModel => (DrilldownWindowViewModel)DataContext;

        /// <summary>
        /// Makes the Excel window the owner, so the drilldown window stays in front of it.
        /// </summary>
        public void UpdateOwner()
        {
            Dispatcher.Invoke(() => new WindowInteropHelper(this).Owner = ExcelContext.Instance.Handle);
        }

        public void AddTab(GridDrilldownViewModelBase viewModel)
        {
            Dispatcher.Invoke(() => ViewModel.AddTab(viewModel));
            Dispatcher.Invoke(Activate);
        }

        public void AddTabs(QueryInfo query, AdoDataSource dataSource, string companyName, AdoQueryStringInfo[] drilldownInfos)
        {
            Dispatcher.Invoke(() => ViewModel.AddTabs(query, dataSource, companyName, drilldownInfos));
            Dispatcher.Invoke(Activate);
        }
    }
}
