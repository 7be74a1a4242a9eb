/*
 * Combines a filter field with two lookup lists, FilterFieldLookupList and AllLookupValuesList,
 * and switches between two resizer layouts depending on whether the filter text is empty. A
 * selection made in the inner list-filter control, or Return pressed in a lookup list, is
 * re-raised as this control's bubbling ItemSelected event. Down in the filter field moves focus
 * into the list. GetExactMatchFunction and FilterMatchesPredicate expose matching delegates that
 * compare the LookupValueViewModel display values with the current filter text,
 * case-insensitively.
 */
namespace Telrirex.Jfx.Views {
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using TalbeTia.UI.Controls;
    using TalbeTia.UI.Controls.Resizer;
    using Telrirex.Jfx.ViewModels;

    /// <summary>
    /// Interaction logic for DualFilterableListControl.xaml.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal partial class DualFilterableListControl : UserControl {
        static public DependencyProperty TwoColumnsForSecondaryProperty = DependencyProperty.Register("TwoColumnsForSecondary", typeof(bool), typeof(DualFilterableListControl));
        static public DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(DualFilterableListControl));
        static public DependencyProperty SecondaryHeaderTextProperty = DependencyProperty.Register("SecondaryHeaderText", typeof(string), typeof(DualFilterableListControl));
        /// <summary>
        /// Only this property registers metadata, so it starts Collapsed. The other three use type
        /// defaults: false for the bool and null for the strings.
        /// </summary>
        static public DependencyProperty FilterBuilderVisibilityProperty = DependencyProperty.Register("FilterBuilderVisibility", typeof(Visibility), typeof(DualFilterableListControl), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// One outward selection event, fed both by the inner list-filter control and by Return in
        /// a lookup list.
        /// </summary>
        static public readonly RoutedEvent ItemSelectedEvent = EventManager.RegisterRoutedEvent("ItemSelected", RoutingStrategy.Bubble, typeof(ItemRoutedEventHandler), typeof(DualFilterableListControl));
        public event ItemRoutedEventHandler ItemSelected {
            add { AddHandler(ItemSelectedEvent, value); }
            remove { RemoveHandler(ItemSelectedEvent, value); }
        }

        /// <summary>
        /// Created on first read and cached, so every read returns the same delegate instance. The
        /// delegate reads the filter text when it is called, not when it is created.
        /// </summary>
        private Func<object> myGetExactMatchFunction;
        public Func<object> GetExactMatchFunction {
            get { return myGetExactMatchFunction ?? (myGetExactMatchFunction = this.GetExactMatch); }
        }

        private Predicate<object> myFilterMatchesPredicate;
        /// <summary>
        /// Cached the same way as GetExactMatchFunction.
        /// </summary>
        public Predicate<object> FilterMatchesPredicate {
            get { return myFilterMatchesPredicate ?? (myFilterMatchesPredicate = this.FilterMatches); }
        }

        /// <summary>
        /// Whether the secondary list shows two columns.
        /// </summary>
        public bool TwoColumnsForSecondary {
            get { return (bool)this.GetValue(DualFilterableListControl.TwoColumnsForSecondaryProperty); }
            set {
                bool oldValue = (bool)this.GetValue(DualFilterableListControl.TwoColumnsForSecondaryProperty);
                if (value != oldValue) {
                    this.SetValue(DualFilterableListControl.TwoColumnsForSecondaryProperty, value);
                }
            }
        }

        /// <summary>
        /// The header text of the primary list.
        /// </summary>
        public string HeaderText {
            get { return (string)this.GetValue(DualFilterableListControl.HeaderTextProperty); }
            set {
                string oldValue = (string)this.GetValue(DualFilterableListControl.HeaderTextProperty);
                if (value != oldValue) {
                    this.SetValue(DualFilterableListControl.HeaderTextProperty, value);
                }
            }
        }

        /// <summary>
        /// The header text of the secondary list.
        /// </summary>
        public string SecondaryHeaderText {
            get { return (string)this.GetValue(DualFilterableListControl.SecondaryHeaderTextProperty); }
            set {
                string oldValue = (string)this.GetValue(DualFilterableListControl.SecondaryHeaderTextProperty);
                if (value != oldValue) {
                    this.SetValue(DualFilterableListControl.SecondaryHeaderTextProperty, value);
                }
            }
        }

        /// <summary>
        /// The visibility of the filter builder component.
        /// </summary>
        public Visibility FilterBuilderVisibility {
            get { return (Visibility)this.GetValue(DualFilterableListControl.FilterBuilderVisibilityProperty); }
            set {
                Visibility oldValue = (Visibility)this.GetValue(DualFilterableListControl.FilterBuilderVisibilityProperty);
                if (value != oldValue) {
                    this.SetValue(DualFilterableListControl.FilterBuilderVisibilityProperty, value);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DualFilterableListControl"/> class.
        /// </summary>
        public DualFilterableListControl() {
            this.InitializeComponent();
        }

        private void ListFilterControl_ItemSelected(object sender, ItemRoutedEventArgs e) {
            // Re-raised under this control's own event, so listeners see one ItemSelected for the
            // whole control, carrying the same item.
            var newArgs = new ItemRoutedEventArgs(e.Item, DualFilterableListControl.ItemSelectedEvent);
            this.RaiseEvent(newArgs);
        }

        private void FilterFieldLookupListFilterControl_FilterValueChanged(object sender, RoutedEventArgs e) {
            // A non-empty filter swaps the two-list layout for the combined one; clearing the
            // filter to an empty string restores it.
            if (this.FilterFieldLookupListFilterControl.FilterValue.Length > 0) {
                this.DualListResizer.Visibility = Visibility.Collapsed;
                this.CombinedListResizer.Visibility = Visibility.Visible;
            } else {
                this.CombinedListResizer.Visibility = Visibility.Collapsed;
                this.DualListResizer.Visibility = Visibility.Visible;
            }
        }

        private void LookupList_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Return) {
                // The selected item is passed on even when it is null, so listeners must accept a
                // null Item when nothing is selected.
                ListView lookupList = sender as ListView;

                if (lookupList != null) {
                    var newArgs = new ItemRoutedEventArgs(lookupList.SelectedItem, DualFilterableListControl.ItemSelectedEvent);
                    this.RaiseEvent(newArgs);
                }

                // Return is marked handled even when the sender is not a ListView.
                e.Handled = true;
            }
        }

        private void FilterFieldLookupListFilterControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // Acts only while AllLookupValuesList is hidden and FilterFieldLookupList has items.
            if (!this.AllLookupValuesList.IsVisible && e.Key == System.Windows.Input.Key.Down && this.FilterFieldLookupList.HasItems) {
                // ContainerFromItem returns null when the first item's container has not been
                // generated yet. In that case nothing happens and the key stays unhandled.
                ListViewItem firstItem = this.FilterFieldLookupList.ItemContainerGenerator.ContainerFromItem(this.FilterFieldLookupList.Items[0]) as ListViewItem;

                if (firstItem != null) {
                    // A selection at index 1 or later is kept, and anything else becomes the first
                    // item: -1 becomes 0 and 3 stays 3. Focus still goes to the first item's
                    // container.
                    this.FilterFieldLookupList.SelectedIndex = this.FilterFieldLookupList.SelectedIndex >= 1 ? this.FilterFieldLookupList.SelectedIndex : 0;
                    firstItem.Focus();
                    e.Handled = true;
                }
            }
        }

        private object GetExactMatch() {
            // Tests upper-cased text for equality, so a filter of "abc" matches "ABC" but not
            // "ABCD". Every item must be a LookupValueViewModel, since Cast throws on any other
            // type. The result is null when nothing matches.
            var exactFilterValueMatch = this.AllLookupValuesList.Items.Cast<LookupValueViewModel>().Where(item => item.DisplayValue.ToUpper() == this.FilterFieldLookupListFilterControl.FilterValue.ToUpper()).FirstOrDefault();

            return exactFilterValueMatch;
        }

        private bool FilterMatches(object item) {
            LookupValueViewModel lookupValueViewModel = item as LookupValueViewModel;

            // Items that are not a LookupValueViewModel, null included, pass. Other items need an
            // upper-cased substring match, so an empty filter keeps every item and "ab" keeps
            // "Cabin".
            return (lookupValueViewModel == null) || lookupValueViewModel.DisplayValue.ToUpper().Contains(this.FilterFieldLookupListFilterControl.FilterValue.ToUpper());
        }
    }
}
