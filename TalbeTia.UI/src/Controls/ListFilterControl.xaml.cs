/*
 * Filters a host-supplied ListView as the user types in a text box. On each text change the host's
 * predicate becomes the list's item filter, and an optional exact-match callback chooses the item
 * to select and scroll to. Enter raises a bubbling ItemSelected event with the selected item and
 * then clears the text, which removes the filter again. Down arrow moves focus from the text box
 * into the list. The host must set List, FilterMatches and GetExactMatch as dependency properties;
 * while List is null, the text and key handlers do nothing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TalbeTia.UI.Extensions;

namespace TalbeTia.UI.Controls
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class ListFilterControl : UserControl
    {
        /// <summary>
        /// Registered under the name List, so bindings and styles refer to it as List, matching the
        /// CLR property rather than this field's name.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty;
        public static readonly DependencyProperty FilterMatchesProperty;
        public static readonly DependencyProperty GetExactMatchProperty;
        public static readonly RoutedEvent ItemSelectedEvent;
        public static readonly RoutedEvent FilterValueChangedEvent;
        public static readonly DependencyProperty FilterValueProperty;
        public static readonly DependencyProperty ForegroundProperty;
        public static readonly DependencyProperty DisabledForegroundProperty;

        public ListView List
        {
            get { return (ListView)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Assigned directly to the list's Items.Filter while the filter text is non-empty, so the
        /// collection view calls it once per item to decide visibility.
        /// </summary>
        public Predicate<object> FilterMatches
        {
            get { return (Predicate<object>)GetValue(FilterMatchesProperty); }
            set { SetValue(FilterMatchesProperty, value); }
        }

        /// <summary>
        /// Called with no arguments after each non-empty filter change. A non-null result is
        /// selected; null falls back to the first visible item. If it is unset, selection and
        /// scrolling are left alone.
        /// </summary>
        public Func<object> GetExactMatch
        {
            get { return (Func<object>)GetValue(GetExactMatchProperty); }
            set { SetValue(GetExactMatchProperty, value); }
        }

        public event ItemRoutedEventHandler ItemSelected
        {
            add { AddHandler(ItemSelectedEvent, value); }
            remove { RemoveHandler(ItemSelectedEvent, value); }
        }

        public event RoutedEventHandler FilterValueChanged
        {
            add { AddHandler(FilterValueChangedEvent, value); }
            remove { RemoveHandler(FilterValueChangedEvent, value); }
        }

        /// <summary>
        /// Never returns null: an unset value reads as an empty string.
        /// </summary>
        public string FilterValue
        {
            get { return (string)GetValue(FilterValueProperty) ?? string.Empty; }
            set { SetValue(FilterValueProperty, value); }
        }

        /// <summary>
        /// Separate from the inherited Control.Foreground and defaults to black. The setter skips
        /// the write when the same brush reference is already stored.
        /// </summary>
        public new Brush Foreground
        {
            get { return GetValue(ForegroundProperty) as Brush; }
            set
            {
                if (GetValue(ForegroundProperty) as Brush != value)
                {
                    SetValue(ForegroundProperty, value);
                }
            }
        }

        /// <summary>
        /// Defaults to gray and uses the same reference check as Foreground.
        /// </summary>
        public Brush DisabledForeground
        {
            get { return GetValue(DisabledForegroundProperty) as Brush; }
            set
            {
                if (GetValue(DisabledForegroundProperty) as Brush != value)
                {
                    SetValue(DisabledForegroundProperty, value);
                }
            }
        }

        static ListFilterControl()
        {
            ItemsProperty = DependencyProperty.Register("List", typeof(ListView), typeof(ListFilterControl));

            FilterMatchesProperty = DependencyProperty.Register("FilterMatches", typeof(Predicate<object>), typeof(ListFilterControl));

            GetExactMatchProperty = DependencyProperty.Register("GetExactMatch", typeof(Func<object>), typeof(ListFilterControl));

            ItemSelectedEvent = EventManager.RegisterRoutedEvent("ItemSelected", RoutingStrategy.Bubble, typeof(ItemRoutedEventHandler), typeof(ListFilterControl));
            
            FilterValueChangedEvent = EventManager.RegisterRoutedEvent("FilterValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ListFilterControl));
            
            FilterValueProperty = DependencyProperty.Register("FilterValue", typeof(string), typeof(ListFilterControl));

            ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(ListFilterControl),
                                                             new FrameworkPropertyMetadata(Brushes.Black));

            DisabledForegroundProperty = DependencyProperty.Register("DisabledForeground", typeof(Brush), typeof(ListFilterControl),
                                                                     new FrameworkPropertyMetadata(Brushes.Gray));
        }

        public ListFilterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Empty text removes the filter so every item shows; otherwise the predicate is assigned
        /// again, which makes the view re-run it against the new text. FilterValueChanged is raised
        /// after either branch, but not when List is null.
        /// </summary>
        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (List == null)
            {
                return;
            }
            
            if (string.IsNullOrEmpty(FilterTextBox.Text))
            {
                List.Items.Filter = null;
            }
            else
            {
                List.Items.Filter = FilterMatches;

                if (GetExactMatch != null)
                {
                    // Example: if the callback returns null and two items pass the filter,
                    // Items[0] is the first of those two and gets selected. If none pass, the
                    // earlier selection is left as it was.
                    var exactMatch = GetExactMatch();
                    if (exactMatch != null)
                    {
                        List.SelectedItem = exactMatch;
                    }
                    else if(List.HasItems)
                    {
                        List.SelectedItem = List.Items[0];
                    }
                    
                    List.ScrollIntoView(List.SelectedItem);
                }
            }

            var args = new RoutedEventArgs(FilterValueChangedEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// Preview handlers run before the text box processes the key, so marking Enter or Down as
        /// handled keeps the text box from acting on it. Enter with no selection stays unhandled.
        /// </summary>
        private void FilterTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (List != null && List.SelectedItem != null)
                {
                    var args = new ItemRoutedEventArgs(List.SelectedItem, ItemSelectedEvent, this);
                    OnItemSelected(args);
                    // Clearing the text fires TextChanged, which removes the filter and raises
                    // FilterValueChanged after ItemSelected has been raised.
                    FilterTextBox.Text = string.Empty;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Down && List != null)
            {
                // The first VirtualizingStackPanel inside the list is taken as its items host.
                // When it scrolls by item, its VerticalOffset is the index of the top visible row;
                // for example, an offset of 12.0 focuses row 12, not row 0. If that row's
                // container is not generated, the key is left unhandled.
                var sp = List.FindVisualChildren<VirtualizingStackPanel>().FirstOrDefault();
                if (List.Items.Count > 0 && sp != null)
                {
                    var index = (int)sp.VerticalOffset;
                    var item = List.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;

                    if (item != null)
                    {
                        item.Focus();
                        List.SelectedIndex = index;
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Each load empties the text, which clears the filter through TextChanged, then puts
        /// keyboard focus in the box.
        /// </summary>
        private void ListFilter_Loaded(object sender, RoutedEventArgs e)
        {
            FilterTextBox.Clear();
            FilterTextBox.Focus();
        }

        /// <summary>
        /// Selecting all on focus lets typed input replace the previous filter text.
        /// </summary>
        private void FilterTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox)?.SelectAll();
        }

        /// <summary>
        /// The first click on an unfocused box is swallowed and replaced by an explicit Focus, so
        /// the click does not place the caret and undo the select-all; later clicks behave
        /// normally.
        /// </summary>
        private void FilterTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null && textBox.IsKeyboardFocusWithin == false)
            {
                e.Handled = true;
                textBox.Focus();
            }
        }

        /// <summary>
        /// A click on the search label moves focus to the filter box.
        /// </summary>
        private void SearchTextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FilterTextBox.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Overridable hook; the base version raises the event so it bubbles up from this control.
        /// </summary>
        protected virtual void OnItemSelected(ItemRoutedEventArgs e)
        {
            RaiseEvent(e);
        }
    }

    public delegate void ItemRoutedEventHandler(object sender, ItemRoutedEventArgs e);

    /// <summary>
    /// Carries the chosen item. The routed event and source default to null, so a caller that omits
    /// them must set RoutedEvent before raising.
    /// </summary>
    public class ItemRoutedEventArgs : RoutedEventArgs
    {
        public object Item { get; private set; }

        public ItemRoutedEventArgs(object item, RoutedEvent routedEvent = null, object source = null) :
            base(routedEvent, source)
        {
            Item = item;
        }
    }
}
