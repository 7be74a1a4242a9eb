/*
 * Code-behind for a day-of-month picker that exposes a bindable collection of calendar item view
 * models and opens its dropdown when the text box is clicked. The markup displays the DaysOfMonth
 * items, and the mouse-up handler reaches the toggle button through the ToggleButton property.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telrirex.Scheduler.ViewModels;
using Telrirex.Telemetry;

namespace Telrirex.Scheduler.Controls
{
    [TemplatePart(Name = "DayOfMonthPickerToggleButton", Type = typeof(ToggleButton))]
    public partial class JetDayOfMonthPicker : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the value stays null until a binding or caller sets it.
        /// </summary>
        public static DependencyProperty DaysOfMonthProperty =
            DependencyProperty.Register("DaysOfMonth",
                typeof(IEnumerable<CalendarItemViewModel>),
                typeof(JetDayOfMonthPicker));

        public IEnumerable<CalendarItemViewModel> DaysOfMonth
        {
            get { return this.GetValue(DaysOfMonthProperty) as IEnumerable<CalendarItemViewModel>; }
            set { this.SetValue(DaysOfMonthProperty, value); }
        }

        ToggleButton myToggleButton;
        ToggleButton ToggleButton
        {
            get
            {
                // Uses myToggleButton when it has been set, otherwise falls back to the
                // DayOfMonthPickerToggleButton element from the markup.
                return myToggleButton
                    ?? DayOfMonthPickerToggleButton;
            }
        }

        public JetDayOfMonthPicker()
        {
            InitializeComponent();
        }

        private void DayOfMonthPickerTextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Open the dropdown
            ToggleButton.IsChecked = true;
            // Setting IsChecked does not raise Click on its own, so the event is raised explicitly
            // for handlers attached to the button's Click.
            ToggleButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }
    }
}
