/*
 * Code-behind for the filter list view that keeps the newest filter in sight by scrolling Scroller
 * to its bottom whenever the item container generator reports an added item.
 */
using System.Reflection;
using System.Windows.Controls.Primitives;

namespace Telrirex.ReportWizard.Controls
{
    [Obfuscation(Exclude = true)]
    public partial class FiltersControl
    {
        public FiltersControl()
        {
            InitializeComponent();
            // Subscribed here after InitializeComponent, since ItemsList is only available once
            // the XAML has loaded.
            ItemsList.ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
        }

        private void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                Scroller.ScrollToBottom();
            }
        }
    }
}
