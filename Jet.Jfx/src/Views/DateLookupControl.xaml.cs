/*
 * Hosts a calendar for picking one or more dates and reports the result through a bubbling
 * LookupCompleted routed event. When the control loads, the calendar selects its displayed date
 * and takes focus. Return, or a double-click on a day button, turns the selection into the Date
 * text through SetDateFilter and then raises the event with Cancelled false. Escape raises the
 * event cancelled and leaves Date unchanged. Outside code can only read Date, so it changes only
 * when a lookup completes.
 */
namespace Telrirex.Jfx.Views {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using GartaDex;
    using GartaDex.Resources;

    /// <summary>
    /// Interaction logic for DateLookupControl.xaml.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal partial class DateLookupControl : UserControl {
        /// <summary>
        /// Bubbling, so any ancestor can handle a completed or cancelled lookup without subscribing
        /// to this control itself.
        /// </summary>
        static public RoutedEvent LookupCompletedEvent = EventManager.RegisterRoutedEvent("LookupCompleted", RoutingStrategy.Bubble, typeof(DateLookupCompleteEventHandler), typeof(DateLookupControl));
        public event DateLookupCompleteEventHandler LookupCompleted {
            add { AddHandler(LookupCompletedEvent, value); }
            remove { RemoveHandler(LookupCompletedEvent, value); }
        }

        static public DependencyProperty CalendarSelectionModeProperty = DependencyProperty.Register("CalendarSelectionMode", typeof(CalendarSelectionMode), typeof(DateLookupControl));
        public CalendarSelectionMode CalendarSelectionMode {
            get { return (CalendarSelectionMode)GetValue(CalendarSelectionModeProperty); }
            set {
                CalendarSelectionMode oldValue = (CalendarSelectionMode)GetValue(CalendarSelectionModeProperty);
                if (value != oldValue) {
                    SetValue(CalendarSelectionModeProperty, value);
                }
            }
        }

        static public DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(string), typeof(FrameworkElement));
        public string Date {
            get { return GetValue(DateProperty) as string; }
            // The only writer is SetDateFilter, so this value changes only when a lookup is
            // committed.
            private set {
                string oldValue = GetValue(DateProperty) as string;
                if (value != oldValue) {
                    SetValue(DateProperty, value);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateLookupControl"/> class.
        /// </summary>
        public DateLookupControl() {
            this.InitializeComponent();
        }

        /// <summary>
        /// As a preview handler it sees the keys before the calendar does, and marking them handled
        /// keeps the calendar's ordinary key handlers from acting on them.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Escape) {
                var args = new DateLookupCompleteEventArgs(true, LookupCompletedEvent, this);
                this.RaiseEvent(args);
                e.Handled = true;
            } else if (e.Key == System.Windows.Input.Key.Return) {
                this.DateLookupComplete();
                e.Handled = true;
            }
        }

        private void UserControl_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            base.OnPreviewMouseUp(e);

            // Release the mouse capture that is hogged by the calendar control when
            // the calendar control is inside a dropdown popup...
            if (System.Windows.Input.Mouse.Captured is Calendar || System.Windows.Input.Mouse.Captured is System.Windows.Controls.Primitives.CalendarItem) {
                System.Windows.Input.Mouse.Capture(null);
            }
        }

        private void CalendarDayButton_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            this.DateLookupComplete();
        }

        private void DateLookup_Loaded(object sender, RoutedEventArgs e) {
            // Preselects the displayed date, so pressing Return straight away commits a date
            // rather than an empty filter.
            this.Calendar.SelectedDate = this.Calendar.DisplayDate;
            // Focus lets Escape and Return reach this control's key handler without a click first.
            this.Calendar.Focus();
        }

        /// <summary>
        /// In single-date mode the result is the selected date or an empty string. Otherwise runs
        /// of consecutive days become start..end ranges joined by "|", and each date is formatted
        /// by DateToString.
        /// </summary>
        private void SetDateFilter() {
            if (this.Calendar.SelectionMode == CalendarSelectionMode.SingleDate) {
                this.Date = this.Calendar.SelectedDate is null ? string.Empty : this.Calendar.SelectedDate.Value.DateToString();
            } else {
                StringBuilder dateBuilder = new StringBuilder();

                // Falls back to SelectedDate when SelectedDates is empty; when both are empty the
                // builder stays empty and Date becomes an empty string.
                if (this.Calendar.SelectedDates.Count == 0 && this.Calendar.SelectedDate is not null) {
                    dateBuilder.Append(this.Calendar.SelectedDate.Value.DateToString());
                } else if (this.Calendar.SelectedDates.Count > 0) {
                    // Sorting by date lets a single pass find the runs of consecutive days.
                    SortedList<DateTime, DateTime> dates = new SortedList<DateTime, DateTime>();
                    dates.AddRange(this.Calendar.SelectedDates.Select(date => new KeyValuePair<DateTime, DateTime>(date, date)));

                    // startDate marks where the current run begins and previousDate is its last
                    // day; both begin at the earliest date.
                    DateTime startDate = dates.FirstOrDefault().Value;
                    DateTime previousDate = startDate;

                    foreach (var keyValuePair in dates) {
                        DateTime date = keyValuePair.Value;

                        // If this date does not flow from the previous date
                        if (previousDate.AddDays(1) != date && previousDate != date) {
                            dateBuilder.Append(this.BuildDateString(startDate, previousDate));
                            dateBuilder.Append("|");
                            startDate = date;
                        }

                        previousDate = date;
                    }

                    // A run is only written when the next run starts, so the last run is added
                    // here.
                    dateBuilder.Append(this.BuildDateString(startDate, previousDate));
                }

                this.Date = dateBuilder.ToString();
            }
        }

        /// <summary>
        /// A run with equal start and end gives a single date; otherwise it gives start..end.
        /// </summary>
        private string BuildDateString(DateTime startDate, DateTime previousDate) {
            var builder = new StringBuilder();

            builder.Append(startDate.DateToString());

            if (startDate != previousDate) {
                builder.Append("..");
                builder.Append(previousDate.DateToString());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Date is set before the event is raised, so handlers read the new value.
        /// </summary>
        private void DateLookupComplete() {
            this.SetDateFilter();
            var args = new DateLookupCompleteEventArgs(false, LookupCompletedEvent, this);
            this.RaiseEvent(args);
        }
    }
}
