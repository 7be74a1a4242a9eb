/*
 * Code-behind for a month picker that exposes a bindable Months collection of calendar item view
 * models and opens its dropdown on a click in the text box. The mouse-up handler finds the toggle
 * button through the ToggleButton property, checks it and raises Click.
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
    [TemplatePart(Name = "MonthPickerToggleButton", Type = typeof(ToggleButton))]
    public partial class JetMonthPicker : UserControl
    {
        /// <summary>
        /// Registered without metadata, so Months reads as null until it is bound or assigned.
        /// </summary>
        public static DependencyProperty MonthsProperty =
            DependencyProperty.Register("Months",
                typeof(IEnumerable<CalendarItemViewModel>),
                typeof(JetMonthPicker));

        public IEnumerable<CalendarItemViewModel> Months
        {
            get { return this.GetValue(MonthsProperty) as IEnumerable<CalendarItemViewModel>; }
            set { this.SetValue(MonthsProperty, value); }
        }

        ToggleButton myToggleButton;
        ToggleButton ToggleButton
        {
            get
            {
                // Takes myToggleButton if it is set, otherwise the MonthPickerToggleButton element
                // declared in the markup.
                return myToggleButton
                    ?? MonthPickerToggleButton;
            }
        }

        public JetMonthPicker()
        {
            InitializeComponent();
        }

        private void MonthPickerTextbox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Open the dropdown
            ToggleButton.IsChecked = true;
            // Raises Click by hand because changing IsChecked does not raise it, so Click handlers
            // still run when the text box is clicked.
            ToggleButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }
    }
}
