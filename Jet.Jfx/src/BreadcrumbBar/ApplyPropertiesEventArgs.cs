/*
 * Event data for a routed event about one item and the BreadcrumbItem it belongs to. Those two are
 * fixed by the constructor, while Image, Trace and TraceValue stay settable so handlers can fill
 * them in for the sender to read.
 */
using System.Windows;
using System.Windows.Media;

namespace Telrirex.Jfx.BreadcrumbBar
{
    public class ApplyPropertiesEventArgs : RoutedEventArgs
    {
        public BreadcrumbItem Breadcrumb { get; private set; }

        public object Item { get; private set; }

        public ImageSource Image { get; set; }

        public object Trace { get; set; }

        public string TraceValue { get; set; }

        /// <summary>
        /// Initializes new instance of <see cref="T:System.Windows.RoutedEventArgs" /> class
        /// using the specified routed event identifier.
        /// </summary>
        public ApplyPropertiesEventArgs(object item, BreadcrumbItem breadcrumb, RoutedEvent routedEvent)
            : base(routedEvent)
        {
            this.Item = item;
            this.Breadcrumb = breadcrumb;
        }
    }
}
