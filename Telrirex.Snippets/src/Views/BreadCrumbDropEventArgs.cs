namespace Telrirex.Snippets.Views
{
    using Telrirex.Snippets.ViewModels;
    using System.Windows;

    /// <summary>
    /// Custom event args to hold data for the breadcrumb drop event
    /// </summary>
    class BreadCrumbDropEventArgs(BreadCrumbViewModel breadCrumb, IDataObject data, RoutedEvent routedEvent, object source) : RoutedEventArgs(routedEvent, source)
    {
        /// <summary>
        /// Clicked breadcrumb
        /// </summary>
        public BreadCrumbViewModel BreadCrumb { get; private set; } = breadCrumb;

        /// <summary>
        /// Data transfered in the drop
        /// </summary>
        public IDataObject Data { get; private set; } = data;
    }
}
