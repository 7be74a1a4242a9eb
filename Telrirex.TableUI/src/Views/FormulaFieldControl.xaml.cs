/*
 * Adds a completion popup to a formula text box. Typing '@' opens a list of names, further typed
 * characters narrow the list, and Return, Tab or a left double-click replace the text from the '@'
 * to the caret with a formatted table column reference. IntellisenseStartIndex records where the
 * '@' sits and IntellisenseFilterString holds the text typed after it. The text-change handler,
 * the filter and the insertion all read these two values, so OpenIntellisense must run before any
 * filtering or selecting. While the popup is open, the text box's preview handler interprets Up,
 * Down, Backspace and Left, so focus can stay in the text box.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telrirex.Excel;
using Telrirex.Framework;
using GartaDex;

namespace Telrirex.TableUI.Views
{
  internal partial class FormulaFieldControl
  {
    int IntellisenseStartIndex { get; set; }
    string IntellisenseFilterString { get; set; }

    public FormulaFieldControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Shared by both preview handlers. Escape closes the popup and Return or Tab commit the
    /// selected item; all three keys are marked handled so the text box does not also process them.
    /// </summary>
    void HandleKeyDown(KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        IntellisensePopup.IsOpen = false;
        e.Handled = true;
      }
      else if (e.Key == Key.Return || e.Key == Key.Tab)
      {
        SelectItem();
        e.Handled = true;
      }
    }

    void SelectItem()
    {
      var text = new StringBuilder(FormulaTextBox.Text);
      var newCaretIndex = IntellisenseStartIndex;
      var item = IntellisenseListView.SelectedItem as string;
      item = ExcelApplication.EscapeTableColumnHeader(item);
      var completedText = string.Format(ExcelContext.Instance.FunctionLiterals.TableColumnReferenceFormatStringLocal, item);
      text.Remove(IntellisenseStartIndex, FormulaTextBox.CaretIndex - IntellisenseStartIndex);
      text.Insert(IntellisenseStartIndex, completedText);
      newCaretIndex += completedText.Length;
      IntellisensePopup.IsOpen = false;
      FormulaTextBox.Text = text.ToString();
      FormulaTextBox.CaretIndex = newCaretIndex;
    }

    /// <summary>
    /// Clears any previous filter, anchors the popup at the inserted character, and sets the start
    /// index to the caret minus one, which is the '@' just typed. For example, '@' typed at the end
    /// of "=SUM(" gives caret 6 and start index 5. The first item is preselected.
    /// </summary>
    void OpenIntellisense(TextChange change)
    {
      IntellisenseListView.Items.Filter = null;
      IntellisenseFilterString = string.Empty;
      IntellisensePopup.PlacementRectangle = FormulaTextBox.GetRectFromCharacterIndex(change.Offset, true);
      IntellisensePopup.IsOpen = true;
      IntellisenseStartIndex = FormulaTextBox.CaretIndex - 1;
      IntellisenseListView.SelectedIndex = 0;
      IntellisenseListView.ScrollIntoView(IntellisenseListView.SelectedItem);
    }

    /// <summary>
    /// The filter string is the text from just after the '@' up to the caret; start index 5 with
    /// caret 8 gives the two characters at indices 6 and 7. Example of backtracking: if "cux"
    /// matches nothing after "cu" did, the string reverts to "cu" and that filter is applied again.
    /// </summary>
    void FilterIntellisense()
    {
      var start = IntellisenseStartIndex + 1;
      var oldFilterString = IntellisenseFilterString;
      IntellisenseFilterString = FormulaTextBox.Text.Substring(start, FormulaTextBox.CaretIndex - start);

      // if while filtering all the items are filtered out, filtering is backtracked to the char before the last one
      IntellisenseListView.Items.Filter = FilterIntellisenseItem;
      if (IntellisenseListView.Items.Count == 0)
      {
        IntellisenseFilterString = oldFilterString;
        IntellisenseListView.Items.Filter = FilterIntellisenseItem;
      }

      SelectClosestMatch();
    }

    /// <summary>
    /// Prefers the first item that IsEquivalentTo or starts with the filter string, then the first
    /// item starting with the filter's first letter, and otherwise falls back to index 0. The
    /// chosen item is then scrolled into view.
    /// </summary>
    void SelectClosestMatch()
    {
      var closestMatch = SelectExactMatch();
      if (string.IsNullOrEmpty(closestMatch))
      {
        closestMatch = SelectFirstLetterMatch();
      }

      if (!string.IsNullOrEmpty(closestMatch))
      {
        IntellisenseListView.SelectedItem = closestMatch;
      }
      else
      {
        IntellisenseListView.SelectedIndex = 0;
      }

      IntellisenseListView.ScrollIntoView(IntellisenseListView.SelectedItem);
    }

    string SelectExactMatch()
    {
      foreach (string item in IntellisenseListView.Items)
      {
        if (item.IsEquivalentTo(IntellisenseFilterString))
        {
          return item;
        }

        if (item.StartsWith(IntellisenseFilterString, System.StringComparison.CurrentCultureIgnoreCase))
        {
          return item;
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// Reads IntellisenseFilterString[0], so it relies on the filter string holding at least one
    /// character.
    /// </summary>
    string SelectFirstLetterMatch()
    {
      foreach (string item in IntellisenseListView.Items)
      {
        if (item.StartsWith(IntellisenseFilterString[0].ToString(), System.StringComparison.CurrentCultureIgnoreCase))
        {
          return item;
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// Case-insensitive substring test via ToUpper, so "ol" keeps "Total". An empty filter string
    /// keeps every item, while a null one hides them all.
    /// </summary>
    bool FilterIntellisenseItem(object value)
    {
      var valueString = System.Convert.ToString(value);
      if (IntellisenseFilterString != null)
        return valueString.ToUpper().Contains(IntellisenseFilterString.ToUpper());

      return false;
    }

    /// <summary>
    /// HandleKeyDown runs first. The later checks close the popup when Backspace would delete the
    /// '@' (caret directly after it) or when Left is pressed with the caret at the '@' index. Down
    /// and Up move the list selection within bounds, stopping at the last and first items.
    /// </summary>
    void FormulaTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (IntellisensePopup.IsOpen)
      {
        HandleKeyDown(e);
        if (e.Key == Key.Back && FormulaTextBox.CaretIndex - 1 == IntellisenseStartIndex)
        {
          IntellisensePopup.IsOpen = false;
        }
        else if (e.Key == Key.Left && FormulaTextBox.CaretIndex == IntellisenseStartIndex)
        {
          IntellisensePopup.IsOpen = false;
        }
        else if (e.Key == Key.Down && IntellisenseListView.SelectedIndex < IntellisenseListView.Items.Count - 1)
        {
          IntellisenseListView.SelectedIndex++;
          IntellisenseListView.ScrollIntoView(IntellisenseListView.SelectedItem);
        }
        else if (e.Key == Key.Up && IntellisenseListView.SelectedIndex > 0)
        {
          IntellisenseListView.SelectedIndex--;
          IntellisenseListView.ScrollIntoView(IntellisenseListView.SelectedItem);
        }
      }
    }

    void IntellisenseListView_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      HandleKeyDown(e);
    }

    /// <summary>
    /// Only single-change edits are considered. A one-character insertion of '@' opens the popup
    /// when it is closed, and any other insertion while it is open refilters. Deletions add
    /// nothing, so they never refilter the list.
    /// </summary>
    void FormulaTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (e.Changes.Count == 1)
      {
        var change = e.Changes.First();
        if (change.AddedLength == 1 && !IntellisensePopup.IsOpen && FormulaTextBox.Text[change.Offset] == '@')
        {
          OpenIntellisense(change);
        }
        else if (IntellisensePopup.IsOpen && change.AddedLength > 0 && FormulaTextBox.Text[change.Offset] != '@')
        {
          FilterIntellisense();
        }
      }
    }

    /// <summary>
    /// Only the left button commits the selection into the text.
    /// </summary>
    void IntellisenseListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (e.ChangedButton == MouseButton.Left)
      {
        SelectItem();
      }
    }
  }
}
