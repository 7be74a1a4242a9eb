/*
 * Adds type-to-search to the tables grid. Letters typed while a first-column cell has focus and no
 * cell is being edited are collected into a phrase. The first TableCaptionViewModel whose name
 * starts with that phrase, ignoring case, is then selected, scrolled into view and focused. A 100
 * ms timer counts idle ticks and clears the phrase after eleven ticks without input, so a pause of
 * about a second starts a new search.
 */
using Telrirex.CaptionEditor.ViewModels;
using TalbeTia.UI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Telrirex.CaptionEditor.Views
{
    internal partial class TableNameEditorControl : UserControl
    {
        private DispatcherTimer Timer { get; set; }
        /// <summary>
        /// Counts idle ticks since the last keystroke; each keystroke resets it, and the timer
        /// resets it once it passes 10.
        /// </summary>
        private int TimerCount { get; set; }
        private string SearchPhrase { get; set; }
        private bool IsEditing { get; set; }

        public TableNameEditorControl()
        {
            InitializeComponent();
            Timer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, 100) };
            Timer.Tick += dispatcherTimer_Tick;
            Timer.Start();
            SearchPhrase = string.Empty;
        }

        private void TablesDataGrid_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var cell = Keyboard.FocusedElement as DataGridCell;

            if (cell != null && cell.Column.DisplayIndex == 0 && !IsEditing)
            {
                e.Handled = true;

                // Input within ten ticks extends the phrase. For example, typing 'o' and then 'r'
                // half a second later searches for 'or'; after a longer gap the key starts a new
                // phrase.
                if (TimerCount < 10)
                {
                    SearchPhrase += e.Text;
                }
                else
                {
                    SearchPhrase = e.Text;
                }

                TimerCount = 0;

                var dataGrid = (DataGrid)sender;

                var match = dataGrid.Items.OfType<TableCaptionViewModel>().FirstOrDefault(t => t.Name.ToLower().StartsWith(SearchPhrase.ToLower()));

                if (match != null)
                {
                    dataGrid.SelectedItem = match;
                    dataGrid.ScrollIntoView(match);

                    var row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.SelectedItem);

                    // Moves keyboard focus into the matched row, so the next keystroke again
                    // arrives through a focused cell.
                    row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
            else
            {
                // Input anywhere else, or while a cell is being edited, drops any partial phrase.
                SearchPhrase = string.Empty;
                TimerCount = 0;
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            TimerCount++;

            if (TimerCount > 10)
            {
                SearchPhrase = string.Empty;
                TimerCount = 0;
            }
        }

        private void TablesDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Set while a cell is in edit mode, so typed text reaches the editor instead of the
            // search.
            IsEditing = true;
        }

        private void TablesDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            IsEditing = false;
        }
    }
}
