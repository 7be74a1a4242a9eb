namespace Telrirex.Jfx.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for TwoColumnListView.xaml
    /// </summary>
    public partial class TwoColumnListView : ListView
    {
        /// <summary>
        /// Bindings and styles call SetValue directly and bypass this setter. SelectionMode is kept
        /// in step by the change callback instead.
        /// </summary>
        public bool CanMultiSelectValues
        {
            get => (bool)GetValue(CanMultiSelectValuesProperty);
            set
            {
                var currentValue = (bool)GetValue(CanMultiSelectValuesProperty);
                if (value != currentValue)
                {
                    SetValue(CanMultiSelectValuesProperty, value);
                }
            }
        }

        /// <summary>
        /// The callback does not run for the default of true, so the constructor sets SelectionMode
        /// from the initial value.
        /// </summary>
        public static DependencyProperty CanMultiSelectValuesProperty = DependencyProperty.Register("CanMultiSelectValues", typeof(bool), typeof(TwoColumnListView),new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCanMultiSelectValuesChanged));

        private bool IsMouseDown
        {
            get;
            set;
        }

        public TwoColumnListView()
        {
            this.InitializeComponent();
            this.SelectionMode = this.CanMultiSelectValues ? SelectionMode.Extended : SelectionMode.Single;
        }

        /// <summary>
        /// When focus arrives on the list itself without a mouse press, the first item is selected if none is, and
        /// focus moves to the selected item's container. After a mouse press, the click's own
        /// selection is left alone.
        /// </summary>
        private void ListView_GotFocus(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == this && this.HasItems && !this.IsMouseDown)
            {
                //Needed to be this precise, because Filling the listview with only SelectedItems instead of SelectedIndel 
                //broke the MouseDown part of this equation because found item was 0 instead of the next record.
                if (this.SelectedItems.Count == 0)
                {
                    this.SelectedIndex = 0;
                }
                (this.ItemContainerGenerator.ContainerFromIndex(this.SelectedIndex) as ListViewItem)?.Focus();
                e.Handled = true;
            }
            this.IsMouseDown = false;
        }

        private void ListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.IsMouseDown = true;
        }

        private static void OnCanMultiSelectValuesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = sender as TwoColumnListView;
            ctrl.SelectionMode = (bool)e.NewValue == true ? SelectionMode.Extended : SelectionMode.Single;
        }
    }
}
