/*
 * Declares five shared routed commands that windows and buttons bind to by static reference.
 */
using System.Reflection;
using System.Windows.Input;
using Telrirex.GpUpdater.Resources;

namespace Telrirex.GpUpdater.Commands
{
    [Obfuscation(Exclude = true)]
    internal class GpUpdaterCommands
    {
        /// <summary>
        /// Each command is built with no text, name or input gestures, so any label or key binding
        /// has to be supplied where it is used.
        /// </summary>
        public static RoutedUICommand Cancel = new RoutedUICommand();
        public static RoutedUICommand Run = new RoutedUICommand();
        public static RoutedUICommand Ok = new RoutedUICommand();
        public static RoutedUICommand Browse = new RoutedUICommand();
        public static RoutedUICommand ViewLog = new RoutedUICommand();
    }
}
