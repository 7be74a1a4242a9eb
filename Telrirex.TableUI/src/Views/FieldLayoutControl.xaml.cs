/*
 * Hosts one column's header text box and remove button, and turns clicks and focus into two
 * bubbling routed events, Remove and HeaderFocused, for ancestor controls to handle. While the
 * column view model returns a "Header" message, focus stays in the text box and an error popup is
 * shown.
 */
using System.Reflection;
using Telrirex.TableUI.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telrirex.TableUI.Views
{
    [Obfuscation(Exclude = true)]
    partial class FieldLayoutControl : UserControl
    {
        #region Event Handling

        /// <summary>
        /// Bubbling lets a container of many of these controls subscribe once and tell them apart
        /// by the event source.
        /// </summary>
        public static readonly RoutedEvent RemoveEvent = EventManager.RegisterRoutedEvent("Remove", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FieldLayoutControl));
        public event RoutedEventHandler Remove
        {
            add { AddHandler(RemoveEvent, value); }
            remove { RemoveHandler(RemoveEvent, value); }
        }

        public static readonly RoutedEvent HeaderFocusedEvent = EventManager.RegisterRoutedEvent("HeaderFocused", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FieldLayoutControl));
        public event RoutedEventHandler HeaderFocused
        {
            add { AddHandler(HeaderFocusedEvent, value); }
            remove { RemoveHandler(HeaderFocusedEvent, value); }
        }
        #endregion


        #region Constructor

        public FieldLayoutControl()
        {
            InitializeComponent();
        }
        #endregion


        #region UI Event Hanlers

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(RemoveEvent, this));
        }

        /// <summary>
        /// Enter, Return or Escape leaves the box by moving focus back; Escape also undoes the
        /// edit. Moving focus runs the lost-focus check below, which can keep focus here.
        /// </summary>
        private void HeaderTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var box = sender as TextBox;
            if (box != null)
            {
                if (e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Escape)
                {
                    box.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    if (e.Key == Key.Escape)
                        HeaderTextBox.Undo();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Selecting all on focus lets typing replace the whole header.
        /// </summary>
        private void HeaderTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(HeaderFocusedEvent, this));

            var box = sender as TextBox;
            box?.SelectAll();
        }

        /// <summary>
        /// Handling the first click on an unfocused box stops WPF from placing the caret, so the
        /// SelectAll done on focus survives.
        /// </summary>
        private void HeaderTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var box = sender as TextBox;
            if (box != null && !box.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                box.Focus();
            }
        }

        /// <summary>
        /// Marking the preview event handled cancels the focus change, so a non-null "Header"
        /// result keeps the user in the box with the popup open.
        /// </summary>
        private void HeaderTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (DataContext != null && ((IColumnViewModel)DataContext)["Header"] != null)
            {
                HeaderErrorPopup.IsOpen = true;
                e.Handled = true;
            }
            else
                HeaderErrorPopup.IsOpen = false;
        }
        #endregion
    }
}
