/*
 * Declares the console's routed UI commands as static read-only fields. Each is created once with
 * a display text, a command name and ConsoleCommands as its owner type. The commands hold no
 * logic; what runs, and whether a command is enabled, comes from the CommandBinding that handles
 * it.
 */
namespace Telrirex.Configuration.Console
{
    using System.Windows.Input;

    /// <summary>
    /// The console's own commands, bound by the main window's command bindings.
    /// </summary>
    internal static class ConsoleCommands
    {
        public static readonly RoutedUICommand New = new RoutedUICommand("New", "New", typeof(ConsoleCommands));
        public static readonly RoutedUICommand Connect = new RoutedUICommand("Connect", "Connect", typeof(ConsoleCommands));
        public static readonly RoutedUICommand About = new RoutedUICommand("About", "About", typeof(ConsoleCommands));
        /// <summary>
        /// From here on, the display text has spaces and the name does not; the space-free name
        /// identifies the command, and the text is only what users see.
        /// </summary>
        public static readonly RoutedUICommand DeleteDataSource = new RoutedUICommand("Delete data source", "DeleteDataSource", typeof(ConsoleCommands));
        public static readonly RoutedUICommand DisableDataSource = new RoutedUICommand("Disable data source", "DisableDataSource", typeof(ConsoleCommands));
        public static readonly RoutedUICommand ResetScopesToDefaults = new RoutedUICommand("Reset scopes to defaults", "ResetScopesToDefaults", typeof(ConsoleCommands));
        public static readonly RoutedUICommand Import = new RoutedUICommand("Import", "Import", typeof(ConsoleCommands));
        public static readonly RoutedUICommand RefreshUsers = new RoutedUICommand("Refresh users", "RefreshUsers", typeof(ConsoleCommands));
        public static readonly RoutedUICommand RefreshPermissions = new RoutedUICommand("Refresh permissions", "RefreshPermissions", typeof(ConsoleCommands));
    }
}
