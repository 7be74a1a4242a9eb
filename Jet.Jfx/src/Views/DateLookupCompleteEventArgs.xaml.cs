/*
 * Carries a date lookup's outcome as routed event data: Cancelled is true when the lookup was
 * abandoned and false when a selection was accepted.
 */
using System.Reflection;
using System.Windows;


namespace Telrirex.Jfx.Views {
    [Obfuscation(Exclude = true)]
    internal class DateLookupCompleteEventArgs : RoutedEventArgs {
        public bool Cancelled { get; private set; }

        public DateLookupCompleteEventArgs(bool cancelled, RoutedEvent routedEvent = null, object source = null) : base(routedEvent, source) {
            this.Cancelled = cancelled;
        }
    }
}
