/*
 * Turns user actions on a list of report fields into bubbling FieldAdded and FieldRemoved routed
 * events that carry the affected ReportFieldViewModel. Checking or unchecking a row's checkbox
 * first selects that row in FieldsListView and then raises the matching event. Pressing Return on
 * the selected row raises add or remove, depending on whether the table view model already counts
 * that row as a report field. Nothing here changes model state itself; it only reports the user's
 * choice through the events.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telrirex.TableUI.ViewModels;

namespace Telrirex.TableUI.Views
{
  [Obfuscation(Exclude = true)]
  internal partial class FieldSelectionControl
  {
    /// <summary>
    /// Registered with the bubbling strategy so a handler on any ancestor element receives it. The
    /// wrapper event below only forwards subscriptions to AddHandler and RemoveHandler.
    /// </summary>
    public static readonly RoutedEvent FieldAddedEvent =
      EventManager.RegisterRoutedEvent("FieldAdded", RoutingStrategy.Bubble, typeof(FieldRoutedEventHandler), typeof(FieldSelectionControl));

    public static readonly RoutedEvent FieldRemovedEvent =
      EventManager.RegisterRoutedEvent("FieldRemoved", RoutingStrategy.Bubble, typeof(FieldRoutedEventHandler), typeof(FieldSelectionControl));

    public event FieldRoutedEventHandler FieldAdded
    {
      add { AddHandler(FieldAddedEvent, value); }
      remove { RemoveHandler(FieldAddedEvent, value); }
    }

    public event FieldRoutedEventHandler FieldRemoved
    {
      add { AddHandler(FieldRemovedEvent, value); }
      remove { RemoveHandler(FieldRemovedEvent, value); }
    }
    public FieldSelectionControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The row's DataContext is the field. Selecting it before raising the event makes the Return
    /// key handler act on the row that was toggled last. A sender without a ReportFieldViewModel
    /// context raises nothing.
    /// </summary>
    void CheckBox_Checked(object sender, RoutedEventArgs e)
    {
      var element = sender as FrameworkElement;
      if (element != null)
      {
        var field = element.DataContext as ReportFieldViewModel;
        if (field != null)
        {
          FieldsListView.SelectedItem = field;
          RaiseEvent(new FieldRoutedEventArgs(field, FieldAddedEvent, this));
        }
      }
    }

    void CheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
      var element = sender as CheckBox;
      if (element != null)
      {
        var field = element.DataContext as ReportFieldViewModel;
        if (field != null)
        {
          FieldsListView.SelectedItem = field;
          RaiseEvent(new FieldRoutedEventArgs(field, FieldRemovedEvent, this));
        }
      }
    }

    /// <summary>
    /// Return toggles the selected field: if IsReportField says it is already present, FieldRemoved
    /// is raised, otherwise FieldAdded. The key is marked handled only when DataContext is a
    /// ReportTableViewModel, so in any other context Return passes on to other handlers.
    /// </summary>
    void FieldSelectionControl_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        var viewModel = DataContext as ReportTableViewModel;
        if (viewModel != null)
        {
          if (viewModel.IsReportField(FieldsListView.SelectedItem as ReportFieldViewModel))
          {
            RaiseEvent(new FieldRoutedEventArgs(FieldsListView.SelectedItem as ReportFieldViewModel, FieldRemovedEvent, this));
          }
          else
          {
            RaiseEvent(new FieldRoutedEventArgs(FieldsListView.SelectedItem as ReportFieldViewModel, FieldAddedEvent, this));
          }
          e.Handled = true;
        }
      }
    }

    /// <summary>
    /// Scrolls by the raw wheel delta, so one standard notch of 120 moves the list 120 units. A
    /// positive (upward) delta lowers the offset.
    /// </summary>
    void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      FieldsScrollViewer.ScrollToVerticalOffset(FieldsScrollViewer.VerticalOffset - e.Delta);
    }
  }
}
