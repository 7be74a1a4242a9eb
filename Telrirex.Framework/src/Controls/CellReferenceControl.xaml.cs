using Telrirex.Excel;
using Telrirex.Excel.Shared.Interfaces;
using GartaDex;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.Framework.Controls
{
    /// <summary>
    /// Interaction logic for CellReferenceControl.xaml
    /// </summary>
    [Obfuscation(Exclude = true)]
    public partial class CellReferenceControl : TextBox
    {

        /// <summary>
        /// Value binds two-way by default, so a bound view model receives every address the control
        /// writes from the workbook selection.
        /// </summary>
        public static DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(CellReferenceControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(PropertyChanged)));
        public static DependencyProperty PlaceholderTextProperty = DependencyProperty.Register("PlaceholderText", typeof(string), typeof(CellReferenceControl));

        public string Value {
            get { return this.GetValue(ValueProperty) as string; }
            set { this.SetValue(ValueProperty, value); }
        }

        public string PlaceholderText {
            get { return this.GetValue(PlaceholderTextProperty) as string; }
            set { this.SetValue(PlaceholderTextProperty, value); }
        }

        /// <summary>
        /// Workbook events are only subscribed while the box has focus, so selection changes
        /// elsewhere never overwrite the value.
        /// </summary>
        public CellReferenceControl() {
            InitializeComponent();
            this.GotFocus += CellReferenceControl_GotFocus;
            this.LostFocus += CellReferenceControl_LostFocus;
        }

        /// <summary>
        /// Returns true when Value begins with any report sheet name, bare or quoted with a
        /// trailing '!', compared ignoring case.
        /// </summary>
        private bool ValueStartsWithAnySheetName() {
            // Value must start with name of some sheet
            // (regarldess whether it's quoted - we can't know)
            using (var sheets = ExcelContext.Instance.Report.ReportSheets) {
                foreach (var sheet in sheets) {
                    using (sheet) {
                        var name = sheet.Name;
                        if (Value.StartsWith(name, StringComparison.CurrentCultureIgnoreCase)) return true;
                        name = name.Quote("'") + "!";
                        if (Value.StartsWith(name, StringComparison.CurrentCultureIgnoreCase)) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rewrites a parsable reference as the absolute, external address of the range it resolves
        /// to, so later selection changes cannot alter it.
        /// </summary>
        private void UpdateValue() {
            // This method is not always useful, due to the possibility
            // of dynamic references.

            // Primary use case to protect it against subsequent selection changes

            string reference;
            if (ExcelReference.ParseString(Value, out reference)) {
                using (var worksheet = ExcelContext.Instance.Report.ActiveWorksheet) {
                    var worksheetName = worksheet.Name;
                }
                try {
                    // GetRange can throw for references that do not resolve; the catch keeps the
                    // typed text unchanged.
                    using (var range = ExcelContext.Instance.Application.GetRange(Value)) {
                        Value = range.GetAddress(AddressMode.Absolute, true);
                    }
                }
                catch {
                    // We can't do this - leave the value as it is
                }
            }
        }

        private void Excel_SelectionChanged(object sender, SheetSelectionChangedEventArgs e) {
            // Selection events may arrive off the UI thread, so the dependency property is set
            // through the dispatcher.
            var action = new System.Action(() => Value = e.Range.GetAddress(AddressMode.Absolute, true));
            this.Dispatcher.Invoke(action);
        }

        private void Excel_WorksheetBeforeDoubleClick(object sender, CancelableEventArgs e) {
            // With a XCell being tabbed to, a double-click seems to be triggered regardless
            // of the source of the double-click. To keep this behavior from interfering with the
            // app, we cancel double-click events.
            e.Cancel = true;
        }

        /// <summary>
        /// Handlers are removed before normalising so the address written here cannot be replaced
        /// by a selection event.
        /// </summary>
        private void CellReferenceControl_LostFocus(object sender, RoutedEventArgs e) {
            ExcelContext.Instance.Application.SheetSelectionChanged -= Excel_SelectionChanged;
            ExcelContext.Instance.Application.WorksheetBeforeDoubleClick -= Excel_WorksheetBeforeDoubleClick;
            // Empty or whitespace values and values already naming a sheet are left untouched.
            if (!String.IsNullOrWhiteSpace(Value) && !ValueStartsWithAnySheetName()) {
                UpdateValue();
            }
        }

        private void CellReferenceControl_GotFocus(object sender, RoutedEventArgs e) {
            ExcelContext.Instance.Application.SheetSelectionChanged += Excel_SelectionChanged;
            ExcelContext.Instance.Application.WorksheetBeforeDoubleClick += Excel_WorksheetBeforeDoubleClick;
        }

        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var me = d as CellReferenceControl;
            if (me != null) {
                if (e.Property == ValueProperty) {
                    me.Value = e.NewValue as string;
                }
            }
        }
    }
}
