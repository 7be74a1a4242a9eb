/*
 * Code-behind that forwards the connection control's button clicks to its view model. The log-in
 * and log-out handlers require the DataContext to be a SynapseWithFandSCConnectionViewModel, while
 * the properties button silently does nothing otherwise.
 */
using Telrirex.DataSourceSettings.ViewModels;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Telrirex.DataSourceSettings.Views;

[Obfuscation(Exclude = true)]
public partial class SynapseWithFandSCConnectionView : UserControl
{
    /// <summary>
    /// Reads DataContext through the Dispatcher so any thread can use it; a DataContext of another
    /// type throws InvalidCastException.
    /// </summary>
    private SynapseWithFandSCConnectionViewModel? ViewModel => Dispatcher.Invoke(() => (SynapseWithFandSCConnectionViewModel)DataContext);

    public SynapseWithFandSCConnectionView()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // Passes the hosting window's native handle to the view model.
        var windowInteropHelper = new WindowInteropHelper(Window.GetWindow(this));
        (this.DataContext as SynapseWithFandSCConnectionViewModel)?.ShowAdoPropertiesForm(windowInteropHelper.Handle);
    }

    private async void LogInButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel!.LoginDynamics365();
    }

    private void LogOutButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel!.SetLoggedInStatus(false, true);
        ViewModel.UserName.Value = null;
    }
}
