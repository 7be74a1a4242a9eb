/*
 * Dialog for composing a filter expression in a text box, whose text is the dialog's Value.
 * Operator buttons and matching context-menu items paste tokens such as |, .., &, <>, <, >, = and
 * * at the caret, and the insert action turns the selected rows of the values list into text. The
 * Edited flag records whether the text has changed since the form was set up. While it is false,
 * OK first inserts the current selection, so picking rows and pressing OK is enough. Double-click
 * and drag-and-drop from the list both reuse the insert action.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Telrirex.Framework.Resources;

namespace Telrirex.Framework.Forms
{
    internal partial class FilterLookupForm : LookupFormBase
    {
        public override string Value
        {
            get { return CurrentFilterTextBox.Text; }
        }

        private bool Edited { get; set; }
        private bool RangeFilterAllowed { get; set; }

        public FilterLookupForm()
            : base()
        {
            InitializeComponent();
            // Puts the values list into the designer's panel so it fills the space the layout
            // reserves for it.
            ValuesListView.Dock = DockStyle.Fill;
            ValuesPanel.Controls.Add(ValuesListView);

            ValuesListView.MouseDoubleClick += ValuesListView_MouseDoubleClick;
            ValuesListView.ItemDrag += ValuesListView_ItemDrag;
            Edited = false;
        }

        public FilterLookupForm(string filterValue, bool rangeFilterAllowed = true)
            : this()
        {
            CurrentFilterTextBox.Text = filterValue;
            CurrentFilterTextBox.SelectAll();
            // Setting Text above raises TextChanged, which sets Edited; it is reset here so the
            // preset filter does not count as a user edit.
            Edited = false;
            RangeFilterAllowed = rangeFilterAllowed;
        }

        /// <summary>
        /// Joins the selected rows. A run of adjacent rows becomes first..last: rows 2, 3 and 4
        /// with texts A, B and C give A..C, while rows 2 and 4 give A|C. Empty row texts become ''.
        /// </summary>
        private string BuildMultiSelectFilter()
        {
            var sb = new StringBuilder();

            if (ContiguousValues())
            {
                sb.Append(ConvertValue(ValuesListView.SelectedItems[0].Text));
                sb.Append("..");
                sb.Append(ConvertValue(ValuesListView.SelectedItems[ValuesListView.SelectedItems.Count - 1].Text));
            }
            else
            {
                int count = 0;
                foreach (ListViewItem item in ValuesListView.SelectedItems)
                {
                    if (count > 0)
                    {
                        sb.Append("|");
                    }
                    sb.Append(ConvertValue(item.Text));
                    count++;
                }
            }

            return sb.ToString();
        }

        private bool ContiguousValues()
        {
            // With ranges disabled, every multi-selection is joined with | instead.
            if (!RangeFilterAllowed) return false;

            int lastIndex = ValuesListView.SelectedItems[0].Index;
            foreach (ListViewItem item in ValuesListView.SelectedItems)
            {
                // A jump of more than one index means a gap in the selection; the first pass
                // compares the first row with itself and passes.
                if (item.Index > (lastIndex + 1))
                {
                    return false;
                }
                lastIndex = item.Index;
            }
            return true;
        }

        private string ConvertValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "''";
            }
            return value;
        }

        private void OrToolStripButton_Click(object sender, EventArgs e)
        {
            CurrentFilterTextBox.Paste("|");
            CurrentFilterTextBox.Focus();
        }

        private void RangeToolStripButton_Click(object sender, EventArgs e)
        {
            CurrentFilterTextBox.Paste("..");
            CurrentFilterTextBox.Focus();
        }

        private void AndToolStripButton_Click(object sender, EventArgs e)
        {
            CurrentFilterTextBox.Paste("&");
            CurrentFilterTextBox.Focus();
        }

        private void NotToolStripButton_Click(object sender, EventArgs e)
        {
            CurrentFilterTextBox.Paste("<>");
            CurrentFilterTextBox.Focus();
        }

        private void LessThanToolStripButton_Click(object sender, EventArgs e)
        {
            CurrentFilterTextBox.Paste("<");
            CurrentFilterTextBox.Focus();
        }

        private void GreaterThanToolStripButton_Click(object sender, EventArgs e)
        {
            CurrentFilterTextBox.Paste(">");
            CurrentFilterTextBox.Focus();
        }

        private void EqualsToolStripButton_Click(object sender, EventArgs e)
        {
            CurrentFilterTextBox.Paste("=");
            CurrentFilterTextBox.Focus();
        }

        private void ParenthesesToolStripButton_Click(object sender, EventArgs e)
        {
            string paren;
            // With a selection, only the selected part is wrapped and the selection is widened to
            // take in both brackets. In a|b with b selected (start 2, length 1), the text becomes
            // a|(b) with start 2, length 3. Without a selection, the whole text is wrapped and the
            // caret goes to the end.
            if (CurrentFilterTextBox.SelectionLength > 0)
            {
                var selectionStart = CurrentFilterTextBox.SelectionStart;
                var selectionLength = CurrentFilterTextBox.SelectionLength;
                var firstPart = CurrentFilterTextBox.Text.Substring(0, selectionStart);
                var lastPart = CurrentFilterTextBox.Text.Substring(selectionStart + selectionLength);
                var newText = new StringBuilder();
                paren = "(" + CurrentFilterTextBox.Text.Substring(selectionStart, selectionLength) + ")";
                newText.Append(firstPart);
                newText.Append(paren);
                newText.Append(lastPart);
                CurrentFilterTextBox.Text = newText.ToString();
                CurrentFilterTextBox.SelectionStart = selectionStart;
                CurrentFilterTextBox.SelectionLength = selectionLength + 2;
            }
            else
            {
                paren = CurrentFilterTextBox.Text;
                CurrentFilterTextBox.Text = "(" + paren + ")";
                CurrentFilterTextBox.SelectionStart = CurrentFilterTextBox.Text.Length;
            }
            CurrentFilterTextBox.Focus();
        }

        private void StarButton_Click(object sender, EventArgs e)
        {
            CurrentFilterTextBox.Paste("*");
            CurrentFilterTextBox.Focus();
        }

        private void FilterLookupForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                JetHelpManager.ShowHelp(JetHelpTopics.Filtering);
            }
        }

        private void InsertButton_Click(object sender, EventArgs e)
        {
            // Several rows are turned into a joined filter only while the text is untouched or
            // empty; otherwise just the first selected row is pasted at the caret.
            if (ValuesListView.SelectedItems.Count > 1 && (!Edited || String.IsNullOrEmpty(CurrentFilterTextBox.Text)))
            {
                CurrentFilterTextBox.Paste(BuildMultiSelectFilter());
                CurrentFilterTextBox.Focus();
            }
            else
            {
                if (ValuesListView.SelectedItems.Count > 0)
                {
                    CurrentFilterTextBox.Paste(ConvertValue(ValuesListView.SelectedItems[0].Text));
                    CurrentFilterTextBox.Focus();
                }
            }
        }

        private void ValuesListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // When the insert changes the text, TextChanged sets Edited, so the OK click that
            // follows does not insert the selection a second time.
            InsertButton.PerformClick();
            OkButton.PerformClick();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // Nothing has been typed or inserted yet, so the list selection is taken as the filter
            // before accepting.
            if (!Edited)
            {
                InsertButton.PerformClick();
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CancellationButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void TextBox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // Ctrl+A is handled here so it selects the whole filter text.
                if (e.KeyCode == Keys.A && ((e.Modifiers & Keys.Control) == Keys.Control))
                {
                    textBox.SelectAll();
                }
            }
        }

        private void ValuesListView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // The drag carries the event arguments only to start a move; the drop handler ignores
            // the data.
            this.ValuesListView.DoDragDrop(e, DragDropEffects.Move);
        }

        private void CurrentFilterTextBox_DragOver(object sender, DragEventArgs e)
        {
            if ((e.AllowedEffect & DragDropEffects.Move) != 0)
                e.Effect = DragDropEffects.Move;
        }

        private void CurrentFilterTextBox_DragDrop(object sender, DragEventArgs e)
        {
            // A drop inserts whatever rows are selected in the list, through the same path as the
            // insert button.
            this.InsertButton.PerformClick();
        }

        private void CurrentFilterTextBox_TextChanged(object sender, EventArgs e)
        {
            this.Edited = true;
        }
    }
}
