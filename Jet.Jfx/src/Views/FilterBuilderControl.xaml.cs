/*
 * Exposes two dependency properties for binding: FilterListView and SearchText. Neither registers
 * metadata, so both read as null until they are assigned or bound. InitializeComponent builds the
 * rest of the control from its markup.
 */
namespace Telrirex.Jfx.Views {
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FilterBuilderControl.xaml.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public partial class FilterBuilderControl : UserControl {
        static public readonly DependencyProperty FilterListViewProperty = DependencyProperty.Register("FilterListView", typeof(ListView), typeof(FilterBuilderControl));
        public ListView FilterListView {
            get { return this.GetValue(FilterListViewProperty) as ListView; }
            // Unlike the setters in the other controls, this one writes without first comparing
            // against the current value.
            set { this.SetValue(FilterListViewProperty, value); }
        }

        static public readonly DependencyProperty SearchTextProperty = DependencyProperty.Register("SearchText", typeof(string), typeof(FilterBuilderControl));
        public string SearchText {
            get { return this.GetValue(SearchTextProperty) as string; }
            set { this.SetValue(SearchTextProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterBuilderControl"/> class.
        /// </summary>
        public FilterBuilderControl() {
            this.InitializeComponent();
        }
    }
}
