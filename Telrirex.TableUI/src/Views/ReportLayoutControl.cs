/*
 * Shows the view model's ReportFields as a horizontally scrolling row of FieldLayoutControl items
 * in a ListBox built in code. The ListBox's selected item is bound two-way to SelectedItem, so a
 * click in the list sets the property, and setting the property from outside selects the matching
 * item. Every change of SelectedItem raises the bubbling SelectionChanged event with the new
 * column, or with null when the selection is cleared.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telrirex.TableUI.ViewModels;

namespace Telrirex.TableUI.Views
{
  /// <summary>
  /// The report's columns in order, one FieldLayoutControl each. Selecting a column raises
  /// SelectionChanged with that column.
  /// </summary>
  [Obfuscation(Exclude = true)]
  internal class ReportLayoutControl : UserControl
  {
    /// <summary>
    /// The change callback runs only when the value actually changes, so setting the same column
    /// twice raises a single event.
    /// </summary>
    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
      nameof(SelectedItem), typeof(IColumnViewModel), typeof(ReportLayoutControl),
      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        (d, e) => ((UIElement)d).RaiseEvent(new FieldRoutedEventArgs((IColumnViewModel)e.NewValue, SelectionChangedEvent, d))));

    public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
      "SelectionChanged", RoutingStrategy.Bubble, typeof(FieldRoutedEventHandler), typeof(ReportLayoutControl));

    public event FieldRoutedEventHandler SelectionChanged
    {
      add { AddHandler(SelectionChangedEvent, value); }
      remove { RemoveHandler(SelectionChangedEvent, value); }
    }

    public IColumnViewModel SelectedItem
    {
      get { return (IColumnViewModel)GetValue(SelectedItemProperty); }
      set { SetValue(SelectedItemProperty, value); }
    }

    public ReportLayoutControl()
    {
      var fields = new ListBox { ItemTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(FieldLayoutControl)) } };
      ScrollViewer.SetHorizontalScrollBarVisibility(fields, ScrollBarVisibility.Auto);
      fields.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(StackPanel)) { });
      fields.ItemsPanel.VisualTree.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
      fields.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ReportFields"));
      // Source = this is needed because the path names this control's own property, while the
      // ListBox's inherited DataContext is the view model that supplies ReportFields.
      fields.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(SelectedItem)) { Source = this, Mode = BindingMode.TwoWay });
      Content = fields;
    }
  }
}
