/*
 * A TreeView that keeps its own selection of data items. It supports single or multiple selection,
 * range selection from an anchor item, a separate highlight set used when checkboxes are shown,
 * keyboard navigation and type-to-jump search. Selected data objects are held in SelectedItems and
 * mirrored onto generated TreeViewItem containers through the attached ItemIsSelected property;
 * highlighted objects are held in HighlightedItems and mirrored through ItemIsHighlighted. The
 * mouse and key handlers registered in the constructor collect removed and added lists through the
 * private select, unselect and highlight helpers, then raise SelectionChanged. Containers
 * generated later are reconciled against both lists in Item_Loaded, because the container lookups
 * only see containers that already exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GartaDex;

namespace TalbeTia.UI.Controls
{
  [Obfuscation(Exclude = true)]
  public class JetTreeView : TreeView
  {
    /// <summary>
    /// DisplayExpanders, SelectionMode, SelectedItems, SelectedItem, IsSynchronizedWithCurrentItem,
    /// DisplayCheckBoxes and CanDragItems all send their changes to the shared PropertyChanged
    /// callback, which dispatches on e.Property.
    /// </summary>
    public static DependencyProperty DisplayExpandersProperty = DependencyProperty.Register(nameof(DisplayExpanders), typeof(bool), typeof(JetTreeView), new FrameworkPropertyMetadata(PropertyChanged));
    public static DependencyProperty SelectionModeProperty = DependencyProperty.Register(nameof(SelectionMode), typeof(SelectionMode), typeof(JetTreeView), new FrameworkPropertyMetadata(PropertyChanged));
    public static DependencyProperty SelectedItemsProperty = DependencyProperty.Register(nameof(SelectedItems), typeof(IList), typeof(JetTreeView), new FrameworkPropertyMetadata(PropertyChanged));
    /// <summary>
    /// Binds two-way by default. Its change callback adds the new value to SelectedItems and, in
    /// Single mode, selects the matching container.
    /// </summary>
    public static DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(JetTreeView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(PropertyChanged)));
    /// <summary>
    /// Attached to TreeViewItem containers and two-way by default, so an item style can bind it.
    /// ItemIsSelectedChanged keeps SelectedItems in step when the flag flips.
    /// </summary>
    public static DependencyProperty ItemIsSelectedProperty = DependencyProperty.RegisterAttached("ItemIsSelected", typeof(bool), typeof(JetTreeView), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(ItemIsSelectedChanged)));
    /// <summary>
    /// Attached highlight flag with no change callback. The highlight logic reads HighlightedItems
    /// and only writes this flag onto containers.
    /// </summary>
    public static DependencyProperty ItemIsHighlightedProperty = DependencyProperty.RegisterAttached("ItemIsHighlighted", typeof(bool), typeof(JetTreeView), new FrameworkPropertyMetadata(false));
    public static DependencyProperty IsSynchronizedWithCurrentItemProperty = DependencyProperty.Register("IsSynchronizedWithCurrentItem", typeof(bool), typeof(JetTreeView), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(PropertyChanged)));
    public static DependencyProperty DisplayCheckBoxesProperty = DependencyProperty.Register("DisplayCheckBoxes", typeof(bool), typeof(JetTreeView), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(PropertyChanged)));
    public static DependencyProperty CanDragItemsProperty = DependencyProperty.Register("CanDragItems", typeof(bool), typeof(JetTreeView), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(PropertyChanged)));
    /// <summary>
    /// Container where a range starts. Shift range selection and Shift range highlighting use it as
    /// the fixed end of the range.
    /// </summary>
    private static readonly DependencyProperty AnchorItemProperty = DependencyProperty.Register("AnchorItem", typeof(TreeViewItem), typeof(JetTreeView));
    /// <summary>
    /// Bubbling event whose args carry the removed and added data objects collected by each
    /// selection path.
    /// </summary>
    public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(JetTreeView));
    /// <summary>
    /// Raised only from SelectSingleItem, and only when it is called with raiseEvent set to true.
    /// </summary>
    public static readonly RoutedEvent SelectionMadeEvent = EventManager.RegisterRoutedEvent("SelectionMade", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(JetTreeView));

    private bool myModifierPressed;
    private StringBuilder myJumpToFilter;

    public event SelectionChangedEventHandler SelectionChanged
    {
      add => AddHandler(SelectionChangedEvent, value);
      remove => RemoveHandler(SelectionChangedEvent, value);
    }

    public event RoutedEventHandler SelectionMade
    {
      add => AddHandler(SelectionMadeEvent, value);
      remove => RemoveHandler(SelectionMadeEvent, value);
    }

    public bool DisplayExpanders
    {
      get => (bool)GetValue(DisplayExpandersProperty);
      set => SetValue(DisplayExpandersProperty, value);
    }

    public SelectionMode SelectionMode
    {
      get => (SelectionMode)GetValue(SelectionModeProperty);
      set => SetValue(SelectionModeProperty, value);
    }

    public IList SelectedItems
    {
      get => (IList)GetValue(SelectedItemsProperty);
      set => SetValue(SelectedItemsProperty, value);
    }

    public object SelectedItem
    {
      get => GetValue(SelectedItemProperty);
      set
      {
        // WPF passes BindingOperations.DisconnectedSource through a binding when a container's
        // data context is detached; returning here keeps that sentinel object out of SelectedItem.
        if (value == BindingOperations.DisconnectedSource)
          return;
        SetValue(SelectedItemProperty, value);
      }
    }

    private TreeViewItem AnchorItem
    {
      get => (TreeViewItem)GetValue(AnchorItemProperty);
      set => SetValue(AnchorItemProperty, value);
    }

    public bool IsSynchronizedWithCurrentItem
    {
      get => (bool)GetValue(IsSynchronizedWithCurrentItemProperty);
      set => SetValue(IsSynchronizedWithCurrentItemProperty, value);
    }

    public bool DisplayCheckBoxes
    {
      get => (bool)GetValue(DisplayCheckBoxesProperty);
      set => SetValue(DisplayCheckBoxesProperty, value);
    }

    public bool CanDragItems
    {
      get => (bool)GetValue(CanDragItemsProperty);
      set => SetValue(CanDragItemsProperty, value);
    }

    /// <summary>
    /// Set at construction, by SetSelectedItem and after each SelectedItem change. Item_Loaded
    /// clears it once the container holding SelectedItem has loaded and been selected.
    /// </summary>
    private bool SelectionRequired { get; set; }

    private bool HighlightRequested { get; set; }

    private object ItemToHighlight { get; set; }

    /// <summary>
    /// Re-entrancy guard for TreeViewItem_RequestBringIntoView, whose own BringIntoView call raises
    /// RequestBringIntoView again on the same item.
    /// </summary>
    private bool SuppressRequestBringIntoView { get; set; }

    /// <summary>
    /// Caller-supplied lookup from typed text to a data item. While it is null, keys that reach the
    /// type-to-jump branch are ignored.
    /// </summary>
    public Func<string, object> FindItemMatchingJumpToFilter { get; set; }

    private bool ModifierPressed
    {
      get => myModifierPressed;
      set
      {
        // True only on the change from pressed to released. For example, a Ctrl-click followed by
        // a plain click sets it to true on the plain click; a second plain click sets it back to
        // false.
        FirstClickAfterModifier = myModifierPressed && !value;
        myModifierPressed = value;
      }
    }

    private bool FirstClickAfterModifier { get; set; }

    /// <summary>
    /// Created on first use, so a tree that never receives type-to-jump keys allocates no buffer.
    /// </summary>
    private StringBuilder JumpToFilter => myJumpToFilter ?? (myJumpToFilter = new StringBuilder());

    private DispatcherTimer JumpToDelayTimer { get; set; }

    /// <summary>
    /// ActualHeight of the first generated container. ScrollIntoView multiplies an item count by it
    /// to get a pixel offset, and uses 28 when it is NaN.
    /// </summary>
    private double TreeViewItemHeight { get; set; }

    /// <summary>
    /// Data objects marked in checkbox mode, independent of SelectedItems. Space turns this set
    /// into a selection change through SelectHighlightedItems.
    /// </summary>
    private IList HighlightedItems { get; set; }

    public JetTreeView()
    {
      // handledEventsToo is true so the handler still runs after the TreeViewItem has marked the
      // mouse-down event handled.
      AddHandler(MouseLeftButtonDownEvent, new RoutedEventHandler(TreeViewItem_MouseLeftButtonDown), true);
      AddHandler(PreviewKeyDownEvent, new KeyEventHandler(TreeViewItem_PreviewKeyDown), true);
      AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(TreeViewItem_Expanded));
      SelectedItems = new List<object>();
      HighlightedItems = new List<object>();
      // Each completed generation pass hooks the new containers so they can be reconciled when
      // they load.
      ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
      SelectionRequired = true;
      // One-shot handler; it unsubscribes itself after moving focus to an item.
      GotFocus += new RoutedEventHandler(JetTreeView_GotFocus);
    }

    /// <summary>
    /// A null target reads as not selected; the setter below does nothing for null.
    /// </summary>
    public static bool GetItemIsSelected(DependencyObject target) => target != null && (bool)target.GetValue(ItemIsSelectedProperty);

    public static void SetItemIsSelected(DependencyObject target, bool value) => target?.SetValue(ItemIsSelectedProperty, value);

    public static void SetItemIsHighlighted(DependencyObject target, bool value) => target?.SetValue(ItemIsHighlightedProperty, value);

    public static bool GetItemIsHighlighted(DependencyObject target) => target != null && (bool)target.GetValue(ItemIsHighlightedProperty);

    /// <summary>
    /// Scrolls the virtualizing panel to an item, then optionally selects or highlights it and
    /// gives it keyboard focus. For a top-level item at index 3 with a 28 px row height, the
    /// vertical offset is (0 + 3) * 28 = 84. Returns early for a null item, when no
    /// VirtualizingStackPanel host is found, or when GetItemIndex gives a negative index.
    /// </summary>
    public void ScrollIntoView(object item, bool selectItem = false)
    {
      if (item == null)
        return;
      VirtualizingStackPanel itemsHost = FindItemsHost(this);
      if (itemsHost == null)
        return;
      int index = GetItemIndex(item, out int offsetIndex);
      if (index < 0)
        return;
      double itemHeight = !double.IsNaN(TreeViewItemHeight) ? TreeViewItemHeight : 28.0;
      try
      {
        // Realizes the container at that index so FindTreeViewItem can find it in the generated
        // containers afterwards.
        itemsHost.BringIndexIntoViewPublic(index);
        itemsHost.SetVerticalOffset((offsetIndex + index) * itemHeight);
        // Nothing more to do when the container for the item still has not been generated.
        if (!(FindTreeViewItem(item) is TreeViewItem treeViewItem))
          return;
        if (selectItem)
        {
          // In Single mode the container is selected through SelectItem and reported as added with
          // an empty removed list. In the other modes it is only highlighted.
          if (SelectionMode == SelectionMode.Single)
          {
            List<object> addedItems = new List<object>();
            SelectItem(treeViewItem, addedItems);
            RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, new List<object>(), addedItems));
          }
          else
            HighlightItem(item);
        }
        Keyboard.Focus(treeViewItem);
      }
      catch (Exception ex)
      {
        // Any exception while scrolling or focusing is logged and not rethrown.
        JetLogger.Instance.Log(ex);
      }
    }

    /// <summary>
    /// Sets the flag first, so that if no container exists yet, Item_Loaded selects the item when
    /// its container loads.
    /// </summary>
    public void SetSelectedItem(object item)
    {
      SelectionRequired = true;
      SelectedItem = item;
    }

    /// <summary>
    /// Reports every generated container that was selected as removed, and also empties the
    /// highlight set.
    /// </summary>
    public void ClearSelection()
    {
      List<object> removedItems = new List<object>();
      List<object> addedItems = new List<object>();
      ClearSelection(removedItems);
      ClearHighlightedItems();
      RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, removedItems, addedItems));
    }

    /// <summary>
    /// In Single mode the highlight set is replaced; otherwise the item is added to it. The data
    /// object is recorded even when it has no container yet, and Item_Loaded applies the flag when
    /// one loads.
    /// </summary>
    public void HighlightItem(object item)
    {
      TreeViewItem treeViewItem = FindTreeViewItem(item);
      if (SelectionMode == SelectionMode.Single)
        ClearHighlightedItems();
      if (!HighlightedItems.Contains(item))
        HighlightedItems.Add(item);
      if (treeViewItem != null)
        SetItemIsHighlighted(treeViewItem, true);
      treeViewItem?.BringIntoView();
    }

    /// <summary>
    /// Works on ItemToHighlight. It stops if that is null or has no generated container, and raises
    /// SelectionChanged otherwise.
    /// </summary>
    public void SelectHighlightedItem()
    {
      if (ItemToHighlight == null)
        return;
      List<object> addedItems = new List<object>();
      List<object> removedItems = new List<object>();
      if (!(FindTreeViewItem(ItemToHighlight) is TreeViewItem treeViewItem))
        return;
      if (SelectionMode == SelectionMode.Single)
        SelectSingleItem(treeViewItem, removedItems, addedItems, true);
      else
        SelectItem(treeViewItem, addedItems);
      RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, removedItems, addedItems));
    }

    /// <summary>
    /// Resets the filter on the root and on the child collection of every generated container.
    /// TreeViewItem_Expanded copies the root filter back down when a node opens.
    /// </summary>
    public void ClearFilter()
    {
      foreach (TreeViewItem treeViewItem in GetItemsRecursively(this))
        treeViewItem.Items.Filter = null;
      Items.Filter = null;
    }

    /// <summary>
    /// Collapses only the container. The data object stays in SelectedItems and HighlightedItems,
    /// and nothing happens when no container exists.
    /// </summary>
    public void HideItem(object item)
    {
      if (!(FindTreeViewItem(item) is TreeViewItem treeViewItem))
        return;
      treeViewItem.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Works over GetFilteredItems. Selecting adds to SelectedItems and addedItems only the items
    /// not already selected. For example, with A already selected, selecting all of A, B and C adds
    /// B and C. Deselecting removes items and clears container flags but records nothing in any
    /// list.
    /// </summary>
    public void ToggleSelectAll(bool selectItems, List<object> addedItems = null)
    {
      if (addedItems == null)
        addedItems = new List<object>();
      foreach (object filteredItem in GetFilteredItems())
      {
        if (!selectItems)
        {
          if (SelectedItems.Contains(filteredItem))
            SelectedItems.Remove(filteredItem);
          if (FindTreeViewItem(filteredItem) is TreeViewItem unselectedItem)
            SetItemIsSelected(unselectedItem, false);
        }
        else if (!SelectedItems.Contains(filteredItem))
        {
          SelectedItems.Add(filteredItem);
          addedItems.Add(filteredItem);
          if (FindTreeViewItem(filteredItem) is TreeViewItem treeViewItem)
            SetItemIsSelected(treeViewItem, true);
        }
      }
    }

    /// <summary>
    /// Re-applies the selected flag to each generated container of a filtered item, taking its
    /// state from SelectedItems.
    /// </summary>
    public void UpdateSelectedItemsState()
    {
      foreach (object filteredItem in GetFilteredItems())
      {
        if (FindTreeViewItem(filteredItem) is TreeViewItem treeViewItem)
          SetItemIsSelected(treeViewItem, SelectedItems.Contains(filteredItem));
      }
    }

    /// <summary>
    /// Clears highlights and the selection, then selects the item. Any item that was re-added is
    /// then dropped from removedItems. For example, clicking the already selected A gives removed
    /// [A] and added [A], and the cleanup leaves removed empty. The item then becomes the anchor
    /// and the only highlighted item.
    /// </summary>
    private void SelectSingleItem(
      FrameworkElement item,
      List<object> removedItems,
      List<object> addedItems,
      bool raiseEvent)
    {
      ClearHighlightedItems();
      ClearSelection(removedItems);
      SelectItem(item, addedItems);
      addedItems.ForEach(i => removedItems.Remove(i));
      AnchorItem = item as TreeViewItem;
      SetItemIsHighlighted(AnchorItem, true);
      HighlightedItems.Add(item.DataContext);
      if (!raiseEvent)
        return;
      RaiseEvent(new RoutedEventArgs(SelectionMadeEvent, this));
    }

    /// <summary>
    /// Updates SelectedItems before setting the flag, so the ItemIsSelectedChanged it triggers
    /// finds the item already present and does nothing. The item is added to addedItems even when
    /// it was already selected. Assigning SelectedItem runs PropertyChanged when the value differs,
    /// and that raises its own SelectionChanged.
    /// </summary>
    private void SelectItem(FrameworkElement item, List<object> addedItems)
    {
      if (!SelectedItems.Contains(item.DataContext))
        SelectedItems.Add(item.DataContext);
      addedItems.Add(item.DataContext);
      SelectedItem = item.DataContext;
      SetItemIsSelected(item, true);
    }

    /// <summary>
    /// Removes the item from SelectedItems before clearing the flag, so ItemIsSelectedChanged finds
    /// nothing left to remove.
    /// </summary>
    private void UnselectItem(FrameworkElement item, List<object> removedItems)
    {
      if (SelectedItems.Contains(item.DataContext))
        SelectedItems.Remove(item.DataContext);
      removedItems.Add(item.DataContext);
      SetItemIsSelected(item, false);
    }

    /// <summary>
    /// Only generated containers whose flag is set are reported as removed. Selected items with no
    /// container leave SelectedItems through Clear without being reported.
    /// </summary>
    private void ClearSelection(List<object> removedItems)
    {
      foreach (TreeViewItem treeViewItem in GetItemsRecursively(this).Where<TreeViewItem>(new Func<TreeViewItem, bool>(GetItemIsSelected)))
      {
        removedItems.Add(treeViewItem.DataContext);
        SetItemIsSelected(treeViewItem, false);
      }
      SelectedItems.Clear();
    }

    /// <summary>
    /// Depth-first, pre-order walk over generated containers: each node is followed by its
    /// generated descendants before its next sibling. Indexes with no container are skipped,
    /// together with their subtrees.
    /// </summary>
    private IList<TreeViewItem> GetItemsRecursively(ItemsControl itemsControl)
    {
      List<TreeViewItem> itemsRecursively = new List<TreeViewItem>();
      for (int index = 0; index < itemsControl.Items.Count; ++index)
      {
        if (itemsControl.ItemContainerGenerator.ContainerFromIndex(index) is TreeViewItem container)
        {
          itemsRecursively.Add(container);
          itemsRecursively.AddRange(GetItemsRecursively(container));
        }
      }
      return itemsRecursively;
    }

    /// <summary>
    /// Up and Down step one place in the flattened container order. At either end, or when the item
    /// is not found, the same item is returned; any other key returns null.
    /// </summary>
    private TreeViewItem GetRelativeItem(TreeViewItem item, Key key)
    {
      if (item == null)
        throw new ArgumentNullException(nameof (item));
      switch (key)
      {
        case Key.Up:
        case Key.Down:
          IList<TreeViewItem> itemsRecursively = GetItemsRecursively(this);
          int index = itemsRecursively.IndexOf(item);
          if (index >= 0)
          {
            int relativeIndex = index + ((key == Key.Up) ? -1 : 1);
            if (relativeIndex >= 0 && relativeIndex < itemsRecursively.Count)
              return itemsRecursively[relativeIndex];
          }
          return item;
      }
      return null;
    }

    /// <summary>
    /// Walks up the visual tree from the element above the start, so it returns the nearest
    /// enclosing TreeViewItem. When the start is itself a TreeViewItem, its own ancestor item is
    /// returned.
    /// </summary>
    private TreeViewItem GetParent(DependencyObject item)
    {
      if (item == null)
        return null;
      for (DependencyObject parent = VisualTreeHelper.GetParent(item); parent != null; parent = VisualTreeHelper.GetParent(parent))
      {
        if (parent is TreeViewItem)
          return parent as TreeViewItem;
      }
      return null;
    }

    /// <summary>
    /// Recursive visual-tree walk to the nearest enclosing JetTreeView. It returns null once the
    /// walk runs out of parents.
    /// </summary>
    private static JetTreeView GetTreeView(DependencyObject item)
    {
      DependencyObject parent = VisualTreeHelper.GetParent(item);
      return parent == null ? null : parent as JetTreeView ?? GetTreeView(parent);
    }

    /// <summary>
    /// The index counts positions in the flattened order from GetItemsRecursively.
    /// </summary>
    private TreeViewItem FindTreeViewItem(int index) => GetItemsRecursively(this)[index];

    /// <summary>
    /// First container whose DataContext is the same reference as the given object, or null.
    /// </summary>
    private TreeViewItem FindTreeViewItem(object dataContext) => GetItemsRecursively(this).FirstOrDefault<TreeViewItem>(i => i.DataContext == dataContext);

    private int FindTreeViewItemIndex(TreeViewItem item) => item == null ? -1 : GetItemsRecursively(this).IndexOf(item);

    /// <summary>
    /// Walks GetFilteredItems in order and flips inRange at each of the two endpoints, so the
    /// selection covers anchor to target inclusive in either direction. For example, with items A B
    /// C D, anchor B and target D: B turns inRange on and is selected, C is selected while in
    /// range, and D is selected and turns it off. Items without containers are added straight to
    /// SelectedItems. Nested items take part only when a filter is set and DisplayExpanders is on.
    /// </summary>
    private void SelectMultipleItemsContinuously(
      TreeViewItem treeViewItem,
      List<object> removedItems,
      List<object> addedItems)
    {
      if (AnchorItem == null)
        return;
      if (AnchorItem == treeViewItem)
      {
        ClearSelection(removedItems);
        SelectSingleItem(treeViewItem, removedItems, addedItems, true);
      }
      else
      {
        bool inRange = false;
        ClearSelection(removedItems);
        foreach (object filteredItem in GetFilteredItems())
        {
          TreeViewItem filteredTreeViewItem = FindTreeViewItem(filteredItem);
          if (filteredItem == treeViewItem.DataContext || filteredItem == AnchorItem.DataContext)
          {
            inRange = !inRange;
            if (!SelectedItems.Contains(filteredItem))
              SelectedItems.Add(filteredItem);
            if (filteredTreeViewItem != null)
              SelectItem(filteredTreeViewItem, addedItems);
            else
              addedItems.Add(filteredItem);
          }
          else if (inRange)
          {
            if (filteredTreeViewItem == null)
            {
              if (!SelectedItems.Contains(filteredItem))
                SelectedItems.Add(filteredItem);
              addedItems.Add(filteredItem);
            }
            else
              SelectItem(filteredTreeViewItem, addedItems);
          }
        }
      }
    }

    /// <summary>
    /// Toggle rule: if any highlighted item is unselected, every highlighted item is selected;
    /// otherwise every highlighted item is unselected. For example, highlighting A and B with only
    /// A selected selects B; pressing Space again then unselects both.
    /// </summary>
    private void SelectHighlightedItems(List<object> removedItems, List<object> addedItems)
    {
      bool anyUnselected = false;
      foreach (object highlightedItem in HighlightedItems)
      {
        if (!SelectedItems.Contains(highlightedItem))
        {
          anyUnselected = true;
          break;
        }
      }
      foreach (object highlightedItem in HighlightedItems)
      {
        TreeViewItem treeViewItem = FindTreeViewItem(highlightedItem);
        if (anyUnselected)
        {
          if (treeViewItem != null)
            SelectItem(treeViewItem, addedItems);
          else if (!SelectedItems.Contains(highlightedItem))
          {
            SelectedItems.Add(highlightedItem);
            addedItems.Add(highlightedItem);
          }
        }
        else if (treeViewItem != null)
          UnselectItem(treeViewItem, removedItems);
        else if (SelectedItems.Contains(highlightedItem))
        {
          SelectedItems.Remove(highlightedItem);
          removedItems.Add(highlightedItem);
        }
      }
    }

    /// <summary>
    /// Same endpoint-toggling walk as SelectMultipleItemsContinuously, applied to the highlight
    /// set; the selection is left unchanged. SetItemIsHighlighted ignores endpoints that have no
    /// container.
    /// </summary>
    private void HighlightMultipleItemsContinously(TreeViewItem treeViewItem)
    {
      if (AnchorItem == null)
        return;
      if (AnchorItem == treeViewItem)
      {
        ClearHighlightedItems();
        SetItemIsHighlighted(treeViewItem, true);
        HighlightedItems.Add(treeViewItem.DataContext);
      }
      else
      {
        bool inRange = false;
        ClearHighlightedItems();
        foreach (object filteredItem in GetFilteredItems())
        {
          TreeViewItem filteredTreeViewItem = FindTreeViewItem(filteredItem);
          if (filteredItem == treeViewItem.DataContext || filteredItem == AnchorItem.DataContext)
          {
            inRange = !inRange;
            SetItemIsHighlighted(filteredTreeViewItem, true);
            HighlightedItems.Add(filteredItem);
          }
          else if (inRange)
          {
            if (filteredTreeViewItem != null)
              SetItemIsHighlighted(filteredTreeViewItem, true);
            HighlightedItems.Add(filteredItem);
          }
        }
      }
    }

    /// <summary>
    /// Without a filter it returns ItemsSource itself, which holds the top level only, or an empty
    /// list when ItemsSource is null. With a filter, the predicate is applied to the flattened tree
    /// when DisplayExpanders is on, and otherwise to the top level.
    /// </summary>
    private IEnumerable GetFilteredItems()
    {
      List<object> filteredItems = new List<object>();
      if (Items.Filter == null)
        return ItemsSource ?? filteredItems;
      IEnumerable items = DisplayExpanders ? GetAllItems() : ItemsSource;
      if (items == null)
        return filteredItems;
      foreach (object o in items)
      {
        if (Items.Filter(o))
          filteredItems.Add(o);
      }
      return filteredItems;
    }

    /// <summary>
    /// Flattens ItemsSource in pre-order by following GetSubItems at each level. It returns an
    /// empty list when ItemsSource is null.
    /// </summary>
    private IEnumerable GetAllItems()
    {
      List<object> allItems = new List<object>();
      if (ItemsSource == null)
        return allItems;
      foreach (object o in ItemsSource)
      {
        allItems.Add(o);
        if (DisplayExpanders)
          allItems.AddRange(GetAllItems(GetSubItems(o)));
      }
      return allItems;
    }

    private IEnumerable<object> GetAllItems(IEnumerable items)
    {
      List<object> subItems = new List<object>();
      foreach (object o in items)
      {
        subItems.Add(o);
        if (DisplayExpanders)
          subItems.AddRange(GetAllItems(GetSubItems(o)));
      }
      return subItems;
    }

    /// <summary>
    /// Empties the data list and clears the flag on every generated container; items without
    /// containers carry no flag to clear.
    /// </summary>
    private void ClearHighlightedItems()
    {
      HighlightedItems.Clear();
      foreach (TreeViewItem treeViewItem in GetItemsRecursively(this))
        SetItemIsHighlighted(treeViewItem, false);
    }

    /// <summary>
    /// ItemsHost is a non-public ItemsControl property, so it is read through reflection. The
    /// result is null when the property or its getter is not found, when the host is not a
    /// VirtualizingStackPanel, or when an exception is logged.
    /// </summary>
    private VirtualizingStackPanel FindItemsHost(ItemsControl itemsControl)
    {
      BindingFlags bindingAttr = BindingFlags.FlattenHierarchy | BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic;
      Type type = itemsControl.GetType();
      try
      {
        PropertyInfo property = type.GetProperty("ItemsHost", bindingAttr);
        if (property == (PropertyInfo) null)
          return null;
        MethodInfo getMethod = property.GetGetMethod(true);
        return !(getMethod == (MethodInfo) null) ? getMethod.Invoke(itemsControl, (object[]) null) as VirtualizingStackPanel : null;
      }
      catch (Exception ex)
      {
        JetLogger.Instance.Log(ex);
        return null;
      }
    }

    /// <summary>
    /// A plain ItemTemplate is returned as is. A HierarchicalDataTemplate is returned only when its
    /// DataType is a type the item can be assigned to, and null otherwise.
    /// </summary>
    private DataTemplate FindItemTemplate(object item)
    {
      if (!(ItemTemplate is HierarchicalDataTemplate itemTemplate))
        return ItemTemplate;
      return !(itemTemplate.DataType as Type).IsAssignableFrom(item.GetType()) ? null : (DataTemplate) itemTemplate;
    }

    /// <summary>
    /// Returns a 1-based position for itemToFind within itemToSearch's descendants, or -1 when it
    /// is absent. Position counts the direct children scanned so far, plus the position returned by
    /// a recursive hit. For example, for root R with child X, and X with child X1: X gives 1 and X1
    /// gives 1 + 1 = 2.
    /// </summary>
    private int FindItemIndexInChildren(object itemToFind, object itemToSearch)
    {
      IEnumerable<object> subItems = GetSubItems(itemToSearch);
      int position = 0;
      foreach (object subItem in subItems)
      {
        ++position;
        if (subItem == itemToFind)
          return position;
        int childrenRecursive = FindItemIndexInChildren(itemToFind, subItem);
        if (childrenRecursive >= 0)
          return position + childrenRecursive;
      }
      return -1;
    }

    /// <summary>
    /// Reads the binding path from the hierarchical template's ItemsSource and calls the getter of
    /// the property with that name on the item's type. The result is an empty list when there is no
    /// hierarchical template or the ItemsSource is not a Binding, and null when the value is not an
    /// IEnumerable&lt;object&gt;.
    /// </summary>
    private IEnumerable<object> GetSubItems(object parentItem)
    {
      if (!(FindItemTemplate(parentItem) is HierarchicalDataTemplate hierarchicalDataTemplate))
        return new List<object>();
      return !(hierarchicalDataTemplate.ItemsSource is Binding itemsSource) ? (IEnumerable<object>) new List<object>() : parentItem.GetType().GetProperty(itemsSource.Path.Path).GetMethod.Invoke(parentItem, (object[]) null) as IEnumerable<object>;
    }

    /// <summary>
    /// A top-level item returns its index with an offset of 0. Otherwise, when DisplayExpanders is
    /// on, the index becomes 0 and the offset is taken from FindItemIndexInChildren on the first
    /// root whose subtree contains the item. With DisplayExpanders off, a nested item returns -1
    /// and ScrollIntoView stops.
    /// </summary>
    private int GetItemIndex(object item, out int verticalOffsetIndex)
    {
      int itemIndex = Items.IndexOf(item);
      verticalOffsetIndex = 0;
      if (itemIndex < 0 && DisplayExpanders)
      {
        itemIndex = 0;
        foreach (object itemToSearch in (IEnumerable) Items)
        {
          verticalOffsetIndex = FindItemIndexInChildren(item, itemToSearch);
          if (verticalOffsetIndex >= 0)
            break;
        }
      }
      return itemIndex;
    }

    /// <summary>
    /// Adds every filtered item to the highlight set without clearing it first, and flags those
    /// that have containers.
    /// </summary>
    private void HighlightAll()
    {
      foreach (object filteredItem in GetFilteredItems())
      {
        if (!HighlightedItems.Contains(filteredItem))
        {
          HighlightedItems.Add(filteredItem);
          if (FindTreeViewItem(filteredItem) is TreeViewItem treeViewItem)
            SetItemIsHighlighted(treeViewItem, true);
        }
      }
    }

    /// <summary>
    /// Finds the clicked TreeViewItem and updates selection or highlight by SelectionMode, modifier
    /// keys and DisplayCheckBoxes. It then focuses the item and raises SelectionChanged.
    /// </summary>
    private void TreeViewItem_MouseLeftButtonDown(object sender, RoutedEventArgs args)
    {
      ModifierPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
      if (!(GetParent(args.OriginalSource as DependencyObject) is TreeViewItem parent))
        return;
      // A plain click on an already selected item right after a modifier click returns before any
      // change, so the multi-selection made with Ctrl or Shift is kept.
      if (GetItemIsSelected(parent) && FirstClickAfterModifier)
        return;
      List<object> removedItems = new List<object>();
      List<object> addedItems = new List<object>();
      FindTreeViewItem(AnchorItem?.DataContext);
      switch (SelectionMode)
      {
        case SelectionMode.Single:
          SelectSingleItem(parent, removedItems, addedItems, true);
          break;
        case SelectionMode.Multiple:
        case SelectionMode.Extended:
          // Shift extends a range from AnchorItem. In checkbox mode it extends the highlight,
          // otherwise the selection.
          if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
          {
            if (DisplayCheckBoxes)
              HighlightMultipleItemsContinously(parent);
            else
              SelectMultipleItemsContinuously(parent, removedItems, addedItems);
            break;
          }
          // Ctrl toggles only the clicked item. In checkbox mode that toggles its highlight;
          // otherwise it toggles its selection.
          if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
          {
            if (DisplayCheckBoxes)
            {
              bool newValue = !GetItemIsHighlighted(parent);
              SetItemIsHighlighted(parent, newValue);
              if (newValue && !HighlightedItems.Contains(parent.DataContext))
                HighlightedItems.Add(parent.DataContext);
              else if (!newValue && HighlightedItems.Contains(parent.DataContext))
                HighlightedItems.Remove(parent.DataContext);
            }
            else if (GetItemIsSelected(parent))
            {
              UnselectItem(parent, removedItems);
              break;
            }
            else
            {
              SelectItem(parent, addedItems);
              break;
            }
            break;
          }
          // A plain click without checkboxes replaces the selection. With checkboxes it replaces
          // the highlight and moves the anchor, leaving SelectedItems unchanged.
          if (!DisplayCheckBoxes)
          {
            SelectSingleItem(parent, removedItems, addedItems, true);
            break;
          }
          ClearHighlightedItems();
          SetItemIsHighlighted(parent, true);
          HighlightedItems.Add(parent.DataContext);
          AnchorItem = parent;
          break;
      }
      parent?.Focus();
      // Raised on every click that reaches this point, even when both lists are empty, as on the
      // highlight-only paths.
      RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, removedItems, addedItems));
    }

    /// <summary>
    /// Handles Return (select one), Space in checkbox mode (commit highlights), Ctrl+A outside
    /// Single mode, Up and Down, and Tab. Any other key feeds the type-to-jump buffer. Only events
    /// whose original source is a TreeViewItem are handled.
    /// </summary>
    private void TreeViewItem_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      ModifierPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
      List<object> outAddedItems = new List<object>();
      List<object> removedItems = new List<object>();
      if (!(e.OriginalSource is TreeViewItem originalSource))
        return;
      if (e.Key == Key.Return)
        SelectSingleItem(originalSource, removedItems, outAddedItems, true);
      else if (e.Key == Key.Space && DisplayCheckBoxes)
      {
        SelectHighlightedItems(removedItems, outAddedItems);
        RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, removedItems, outAddedItems));
      }
      else if (SelectionMode != SelectionMode.Single && e.Key == Key.A && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
      {
        // In checkbox mode Ctrl+A only highlights everything and raises no event.
        if (DisplayCheckBoxes)
          HighlightAll();
        else
        {
          ToggleSelectAll(true, outAddedItems);
          RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, removedItems, outAddedItems));
        }
      }
      else if (e.Key == Key.Up || e.Key == Key.Down)
      {
        if (!(GetRelativeItem(originalSource, e.Key) is TreeViewItem treeViewItem))
          return;
        if (DisplayCheckBoxes)
        {
          if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
          {
            HighlightMultipleItemsContinously(treeViewItem);
          }
          else
          {
            // A plain arrow move in checkbox mode moves the anchor and the single highlight to the
            // new item.
            AnchorItem = treeViewItem;
            ClearHighlightedItems();
            SetItemIsHighlighted(treeViewItem, true);
            HighlightedItems.Add(treeViewItem.DataContext);
          }
        }
        else
        {
          switch (SelectionMode)
          {
            case SelectionMode.Single:
              // SelectionMade is raised on arrow moves only when IsSynchronizedWithCurrentItem is
              // true.
              SelectSingleItem(treeViewItem, removedItems, outAddedItems, IsSynchronizedWithCurrentItem);
              break;
            case SelectionMode.Multiple:
            case SelectionMode.Extended:
              if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
              {
                SelectMultipleItemsContinuously(treeViewItem, removedItems, outAddedItems);
                break;
              }
              SelectSingleItem(treeViewItem, removedItems, outAddedItems, IsSynchronizedWithCurrentItem);
              break;
          }
        }
        RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, removedItems, outAddedItems));
      }
      else if (e.Key == Key.Tab)
      {
        // Shift+Tab moves focus to the previous element; Tab moves it in the Right direction.
        TraversalRequest request = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? new TraversalRequest(FocusNavigationDirection.Previous) : new TraversalRequest(FocusNavigationDirection.Right);
        originalSource.MoveFocus(request);
      }
      else
      {
        if (FindItemMatchingJumpToFilter == null)
          return;
        KeyConverter keyConverter = new KeyConverter();
        // Appends the key's name, so typing B then O within the delay builds "BO".
        JumpToFilter.Append(keyConverter.ConvertToString(e.Key));
        if (JumpToDelayTimer == null)
        {
          JumpToDelayTimer = new DispatcherTimer();
          JumpToDelayTimer.Interval = TimeSpan.FromMilliseconds(200.0);
          JumpToDelayTimer.Tick += new EventHandler(DelayTimer_Tick);
        }
        // Stopping and restarting resets the 200 ms window, so the lookup runs 200 ms after the
        // last keystroke.
        JumpToDelayTimer.Stop();
        JumpToDelayTimer.Start();
      }
    }

    /// <summary>
    /// Stops the timer so the lookup runs once per typing burst. A match is scrolled to and
    /// selected, and the buffer is emptied either way.
    /// </summary>
    private void DelayTimer_Tick(object sender, EventArgs e)
    {
      if (sender is DispatcherTimer dispatcherTimer)
        dispatcherTimer.Stop();
      object matchingItem = FindItemMatchingJumpToFilter(JumpToFilter.ToString());
      if (matchingItem != null)
        ScrollIntoView(matchingItem, true);
      JumpToFilter.Clear();
    }

    /// <summary>
    /// Assigning a property back to its own new value causes no further change, so those lines do
    /// not recurse. Only a switch from Extended to Single clears the selection; a switch from
    /// Multiple to Single does not.
    /// </summary>
    private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is JetTreeView jetTreeView))
        return;
      if (e.Property == DisplayExpandersProperty)
      {
        jetTreeView.DisplayExpanders = (bool) e.NewValue;
      }
      else
      {
        if (e.Property == SelectionModeProperty)
        {
          jetTreeView.SelectionMode = (SelectionMode) e.NewValue;
          if ((SelectionMode) e.OldValue == SelectionMode.Extended && jetTreeView.SelectionMode == SelectionMode.Single)
          {
            jetTreeView.ClearSelection();
            return;
          }
        }
        else
        {
          if (e.Property == SelectedItemsProperty)
          {
            jetTreeView.SelectedItems = (IList) e.NewValue;
            return;
          }
          if (e.Property == SelectedItemProperty)
          {
            // SelectionChanged is raised even when no container is found or the mode is not
            // Single, in which case both lists are empty. Setting SelectionRequired lets
            // Item_Loaded select the item once its container loads.
            jetTreeView.SelectedItem = e.NewValue;
            if (!jetTreeView.SelectedItems.Contains(e.NewValue))
              jetTreeView.SelectedItems.Add(e.NewValue);
            List<object> removedItems = new List<object>();
            List<object> addedItems = new List<object>();
            TreeViewItem treeViewItem = jetTreeView.FindTreeViewItem(e.NewValue);
            if (treeViewItem != null && jetTreeView.SelectionMode == SelectionMode.Single)
              jetTreeView.SelectSingleItem(treeViewItem, removedItems, addedItems, jetTreeView.IsSynchronizedWithCurrentItem);
            jetTreeView.RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, removedItems, addedItems));
            jetTreeView.SelectionRequired = true;
          }
          else if (e.Property == IsSynchronizedWithCurrentItemProperty)
          {
            jetTreeView.IsSynchronizedWithCurrentItem = (bool) e.NewValue;
          }
          else if (e.Property == CanDragItemsProperty)
          {
            jetTreeView.CanDragItems = (bool) e.NewValue;
          }
          else
          {
            if (!(e.Property == DisplayCheckBoxesProperty))
              return;
            jetTreeView.DisplayCheckBoxes = (bool) e.NewValue;
          }
        }
      }
    }

    /// <summary>
    /// Acts only once generation has finished. It records the first container's height for
    /// scrolling and hooks every generated container.
    /// </summary>
    private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
    {
      if (ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
        return;
      bool isFirst = true;
      foreach (TreeViewItem treeViewItem in GetItemsRecursively(this))
      {
        if (isFirst)
        {
          TreeViewItemHeight = treeViewItem.ActualHeight;
          isFirst = false;
        }
        treeViewItem.RequestBringIntoView += new RequestBringIntoViewEventHandler(TreeViewItem_RequestBringIntoView);
        treeViewItem.Loaded += new RoutedEventHandler(Item_Loaded);
      }
    }

    /// <summary>
    /// Applies the list state to a container when it loads, then unhooks itself so it runs once per
    /// subscription.
    /// </summary>
    private void Item_Loaded(object sender, RoutedEventArgs e)
    {
      if (!(sender is TreeViewItem treeViewItem))
        return;
      treeViewItem.Loaded -= new RoutedEventHandler(Item_Loaded);
      if (SelectionRequired && SelectedItem != null && treeViewItem.DataContext == SelectedItem)
      {
        // The list passed here is not read afterwards, so no SelectionChanged is raised for this
        // selection.
        SelectItem(treeViewItem, new List<object>(new object[1]
        {
          SelectedItem
        }));
        SelectionRequired = false;
      }
      else
        SetItemIsSelected(treeViewItem, SelectedItems.Contains(treeViewItem.DataContext));
      SetItemIsHighlighted(treeViewItem, HighlightedItems.Contains(treeViewItem.DataContext));
    }

    /// <summary>
    /// On the first focus of the tree, focus moves to the selected item's container, or to the
    /// first generated container when there is none.
    /// </summary>
    private void JetTreeView_GotFocus(object sender, RoutedEventArgs e)
    {
      IList<TreeViewItem> itemsRecursively = GetItemsRecursively(this);
      TreeViewItem treeViewItem = FindTreeViewItem(SelectedItem);
      if (treeViewItem == null && itemsRecursively != null && itemsRecursively.Count > 0)
        treeViewItem = itemsRecursively[0];
      treeViewItem?.Focus();
      GotFocus -= new RoutedEventHandler(JetTreeView_GotFocus);
    }

    /// <summary>
    /// Copies the root filter onto the expanded node's children, so filtering reaches deeper levels
    /// as nodes open.
    /// </summary>
    private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
    {
      if (!(e.OriginalSource is TreeViewItem originalSource))
        return;
      originalSource.Items.Filter = Items.Filter;
    }

    /// <summary>
    /// Replaces an item's own request with a request for a rectangle from 1000 px left of the item
    /// to its right edge, with zero height. For example, a 200 px wide item asks for x from -1000
    /// to 200. The flag stops the nested BringIntoView from handling itself again.
    /// </summary>
    private void TreeViewItem_RequestBringIntoView(
      object sender,
      RequestBringIntoViewEventArgs e)
    {
      if (SuppressRequestBringIntoView)
        return;
      e.Handled = true;
      SuppressRequestBringIntoView = true;
      if (sender is TreeViewItem treeViewItem)
      {
        Rect targetRectangle = new Rect(-1000.0, 0.0, treeViewItem.ActualWidth + 1000.0, 0.0);
        treeViewItem.BringIntoView(targetRectangle);
      }
      SuppressRequestBringIntoView = false;
    }

    /// <summary>
    /// Keeps SelectedItems in step when the attached flag is changed on a container from outside
    /// the selection helpers. The lists are not used to raise SelectionChanged here.
    /// </summary>
    private static void ItemIsSelectedChanged(
      DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      if (!(d is TreeViewItem treeViewItem) || !(GetTreeView(treeViewItem) is JetTreeView treeView))
        return;
      bool newValue = (bool) e.NewValue;
      List<object> removedItems = new List<object>();
      List<object> addedItems = new List<object>();
      if (newValue && !treeView.SelectedItems.Contains(treeViewItem.DataContext))
        treeView.SelectItem(treeViewItem, addedItems);
      else
      {
        if (newValue || !treeView.SelectedItems.Contains(treeViewItem.DataContext))
          return;
        treeView.UnselectItem(treeViewItem, removedItems);
      }
    }
  }
}
