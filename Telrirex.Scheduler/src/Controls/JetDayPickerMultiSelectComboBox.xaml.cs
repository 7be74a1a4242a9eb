/*
 * Code-behind for a multi-select day picker that keeps a select-all check box in step with a
 * bindable collection of calendar item view models. Text and DaysOfTheWeek are dependency
 * properties that the markup binds to. Clicking the select-all box pushes its state onto the items
 * in DaysOfTheWeek, and clicking an individual day's check box recomputes the select-all state
 * from the items.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TalbeTia.UI.Controls;
using Telrirex.Scheduler.ViewModels;
using GartaDex;
using System.Linq;
using Telrirex.Telemetry;

namespace Telrirex.Scheduler.Controls
{
    /// <summary>
    /// Interaction logic for JetDayPickerMultiSelectComboBox.xaml
    /// </summary>
    public partial class JetDayPickerMultiSelectComboBox : UserControl
    {
        public static readonly DependencyProperty TextProperty =            
                     DependencyProperty.Register(                         
                     "Text",                       
                     typeof(string),                  
                     typeof(JetDayPickerMultiSelectComboBox),                   
                     new FrameworkPropertyMetadata(string.Empty)); 


        /// <summary>
        /// Defaults to null, and both click handlers enumerate this collection, so it must be set
        /// before either kind of check box is clicked.
        /// </summary>
        public static readonly DependencyProperty DaysOfTheWeekProperty =
                              DependencyProperty.Register(
                              "DaysOfTheWeek",
                              typeof(IEnumerable<CalendarItemViewModel>),
                              typeof(JetDayPickerMultiSelectComboBox),
                              new FrameworkPropertyMetadata(null));

        public IEnumerable<CalendarItemViewModel> DaysOfTheWeek
        {
            get { return (IEnumerable<CalendarItemViewModel>)GetValue(DaysOfTheWeekProperty); }
            set
            {
                SetValue(DaysOfTheWeekProperty, value);
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public JetDayPickerMultiSelectComboBox()
        {
            this.InitializeComponent();            
        }

        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (sender is JetCheckBox)
            {
                var checkbox = sender as JetCheckBox;
                // IsChecked is a nullable bool, and reading Value requires the box to be checked
                // or unchecked rather than indeterminate.
                var isChecked = checkbox.IsChecked.Value;
                this.DaysOfTheWeek.ForEach(d => { d.IsChecked = isChecked; });
            }
        }

        private void JetCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (sender is JetCheckBox)
            {
                // Checked only when every day is checked, for example six of seven gives false;
                // All returns true for an empty collection, so no days leaves select-all checked.
                SelectAllCheckBox.IsChecked = this.DaysOfTheWeek.All(d => d.IsChecked);
            }
        }
    }
}
