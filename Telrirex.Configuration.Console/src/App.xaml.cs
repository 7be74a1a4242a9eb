namespace Telrirex.Configuration.Console
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml: starts the console with its main window.
    /// </summary>
    public partial class App : Application
    {
    }
}
