/*
 * Declares the WPF application class; its constructor adds no setup.
 */
namespace Telrirex.DashboardBuilder {
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
        public App() {
        }
    }
}
