/*
 * Lists special fields, each with an add button, and raises a bubbling FieldAdded event for a
 * field when its button is clicked. Handlers receive the result of the row field's Clone rather
 * than the instance bound to the list, so the listed field itself is not the object handed on.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telrirex.TableUI.ViewModels;

namespace Telrirex.TableUI.Views
{
  [Obfuscation(Exclude = true)]
  internal partial class SpecialFieldSelectionControl
  {
    /// <summary>
    /// Uses the same event names as FieldSelectionControl but is registered with this owner type,
    /// which routed event registration permits. Handlers must subscribe to this control's fields to
    /// receive these events.
    /// </summary>
    public static readonly RoutedEvent FieldAddedEvent =
      EventManager.RegisterRoutedEvent("FieldAdded", RoutingStrategy.Bubble, typeof(FieldRoutedEventHandler), typeof(SpecialFieldSelectionControl));

    public static readonly RoutedEvent FieldRemovedEvent =
      EventManager.RegisterRoutedEvent("FieldRemoved", RoutingStrategy.Bubble, typeof(FieldRoutedEventHandler), typeof(SpecialFieldSelectionControl));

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
    public SpecialFieldSelectionControl()
    {
      InitializeComponent();
    }

    void AddButton_Click(object sender, RoutedEventArgs e)
    {
      var element = sender as FrameworkElement;
      if (element != null)
      {
        var field = element.DataContext as ReportFieldViewModel;
        if (field != null)
        {
          var clonedField = field.Clone() as ReportFieldViewModel;
          RaiseEvent(new FieldRoutedEventArgs(clonedField, FieldAddedEvent, this));
        }
      }
    }

    /// <summary>
    /// Scrolls by the full wheel delta; a positive (upward) delta lowers the vertical offset.
    /// </summary>
    void SpecialFieldsScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      SpecialFieldsScrollViewer.ScrollToVerticalOffset(SpecialFieldsScrollViewer.VerticalOffset - e.Delta);
    }
  }
}
