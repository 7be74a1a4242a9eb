using System.Windows.Controls;

namespace Telrirex.Jfx.BreadcrumbBar
{
    /// <summary>
    /// One level of a breadcrumb bar: its header is the level's text and its items the levels below it.
    /// </summary>
    public class BreadcrumbItem : HeaderedItemsControl
    {
    }
}
