/*
 * Hosts a scrollable list of filter rows and labels them as a chained condition: the first row
 * gets the Where caption and every later row gets the And caption. The labels are recomputed each
 * time the ListView's item container generator finishes generating containers, so adding or
 * removing rows relabels them. The add button only raises a bubbling FilterAdded event and scrolls
 * to the end; nothing here creates a filter. The dependency properties expose header text, button
 * text, the item template and several visibilities for binding from markup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using GartaDex.Resources;

namespace Telrirex.TableUI.Views
{
  [Obfuscation(Exclude = true)]
  public partial class FilterItemsControl
  {
    public static readonly DependencyProperty HeaderTextProperty =
      DependencyProperty.Register("HeaderText", typeof(string), typeof(FilterItemsControl));

    public string HeaderText
    {
      get { return (string)GetValue(HeaderTextProperty); }
      set { SetValue(HeaderTextProperty, value); }
    }

    public static readonly DependencyProperty HeaderVisibilityProperty =
      DependencyProperty.Register("HeaderVisibility", typeof(Visibility), typeof(FilterItemsControl));

    public Visibility HeaderVisibility
    {
      get { return (Visibility)GetValue(HeaderVisibilityProperty); }
      set { SetValue(HeaderVisibilityProperty, value); }
    }

    public static readonly DependencyProperty WhereTextVisibilityProperty =
      DependencyProperty.Register("WhereTextVisibility", typeof(Visibility), typeof(FilterItemsControl));

    public Visibility WhereTextVisibility
    {
      get { return (Visibility)GetValue(WhereTextVisibilityProperty); }
      set { SetValue(WhereTextVisibilityProperty, value); }
    }

    public static readonly DependencyProperty AddItemButtonTextProperty =
      DependencyProperty.Register("AddItemButtonText", typeof(string), typeof(FilterItemsControl));

    public string AddItemButtonText
    {
      get { return (string)GetValue(AddItemButtonTextProperty); }
      set { SetValue(AddItemButtonTextProperty, value); }
    }

    public static readonly DependencyProperty FilterItemTemplateProperty =
      DependencyProperty.Register("FilterItemTemplate", typeof(DataTemplate), typeof(FilterItemsControl));

    public DataTemplate FilterItemTemplate
    {
      get { return (DataTemplate)GetValue(FilterItemTemplateProperty); }
      set { SetValue(FilterItemTemplateProperty, value); }
    }

    public static readonly DependencyProperty UserDefinedVisibilityProperty =
      DependencyProperty.Register("UserDefinedVisibility", typeof(Visibility), typeof(FilterItemsControl));

    public Visibility UserDefinedVisibility
    {
      get { return (Visibility)GetValue(UserDefinedVisibilityProperty); }
      set { SetValue(UserDefinedVisibilityProperty, value); }
    }

    public static readonly DependencyProperty InclusiveLinkVisibilityProperty =
      DependencyProperty.Register("InclusiveLinkVisibility", typeof(Visibility), typeof(FilterItemsControl));

    public Visibility InclusiveLinkVisibility
    {
      get { return (Visibility)GetValue(InclusiveLinkVisibilityProperty); }
      set { SetValue(InclusiveLinkVisibilityProperty, value); }
    }

    public static readonly RoutedEvent FilterAddedEvent =
      EventManager.RegisterRoutedEvent("FilterAdded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FilterItemsControl));

    public event RoutedEventHandler FilterAdded
    {
      add { AddHandler(FilterAddedEvent, value); }
      remove { RemoveHandler(FilterAddedEvent, value); }
    }

    /// <summary>
    /// Subscribing here means the labels are recomputed after every container generation pass,
    /// including the first.
    /// </summary>
    public FilterItemsControl()
    {
      InitializeComponent();
      FiltersItemsListView.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
    }

    /// <summary>
    /// Acts only once generation has completed, because before that ContainerFromItem can return
    /// null for rows that do not exist yet.
    /// </summary>
    private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
    {
      if (FiltersItemsListView.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
      {
        UpdateFilterControlLabels();
      }
    }

    /// <summary>
    /// No source is set on the arguments, so RaiseEvent uses this control as the source.
    /// ScrollToEnd then moves the view toward the bottom, where an appended row would appear.
    /// </summary>
    void AddButton_Click(object sender, RoutedEventArgs e)
    {
      var routedEventArgs = new RoutedEventArgs(FilterAddedEvent);
      RaiseEvent(routedEventArgs);

      ItemsScrollViewer.ScrollToEnd();
    }

    /// <summary>
    /// Wheel scrolling is suppressed while any row has an open popup, so the wheel does not move
    /// the list underneath it. Otherwise the step is half the delta; for example, a 120 notch
    /// scrolls 60 units.
    /// </summary>
    void ItemsScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
      if (!IsPopupOpen())
      {
        var scrollStep = e.Delta * 0.5;
        ItemsScrollViewer.ScrollToVerticalOffset(ItemsScrollViewer.VerticalOffset - scrollStep);
      }
    }

    /// <summary>
    /// Checks only rows that currently have containers. For each one it walks the row's whole
    /// visual subtree and returns true at the first Popup whose IsOpen is set.
    /// </summary>
    private bool IsPopupOpen()
    {
      foreach (var item in FiltersItemsListView.Items)
      {
        var listViewItem = FiltersItemsListView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
        if (listViewItem != null)
        {
          var popups = FindVisualChildren<Popup>(listViewItem);
          foreach (var popup in popups)
          {
            if (popup.IsOpen)
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// The label depends on the item's position in Items: index 0 gets WhereCaption and any other
    /// index gets AndCaption, so three filters read Where, And, And. Rows without a container or
    /// without a ContentPresenter are skipped. The template must contain an element named
    /// LabelTextBlock, because the cast result is used directly and setting Text on null throws.
    /// </summary>
    private void UpdateFilterControlLabels()
    {
      foreach (var item in FiltersItemsListView.Items)
      {
        var listViewItem = FiltersItemsListView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
        if (listViewItem != null)
        {
          var contentPresenter = FindVisualChild<ContentPresenter>(listViewItem);
          if (contentPresenter != null)
          {
            var labelTextBlock = ((TextBlock)contentPresenter.ContentTemplate.FindName("LabelTextBlock", contentPresenter));
            var index = FiltersItemsListView.Items.IndexOf(item);
            labelTextBlock.Text = index == 0 ? StringResources.WhereCaption : StringResources.AndCaption;
          }
        }
      }
    }

    /// <summary>
    /// Depth-first search that yields every T in the subtree. It does not descend into an element
    /// that matched, so a T nested inside a matched T is not yielded.
    /// </summary>
    private IEnumerable<T> FindVisualChildren<T>(DependencyObject obj) where T : DependencyObject
    {
      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(obj, i);
        if (child is T) yield return (T)child;
        else
        {
          foreach (T childOfChild in FindVisualChildren<T>(child)) yield return childOfChild;
        }
      }
    }

    /// <summary>
    /// Returns the first T in pre-order depth-first order, checking each child before searching
    /// that child's subtree. Returns null if the subtree has none.
    /// </summary>
    private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
    {
      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(obj, i);
        if (child != null && child is T) return (T)child;

        T childOfChild = FindVisualChild<T>(child);
        if (childOfChild != null) return childOfChild;
      }
      return null;
    }
  }
}
