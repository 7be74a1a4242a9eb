using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace TalbeTia.UI.Controls
{
  /// <summary>
  /// A schema object that can be marked as a favorite, so a list can show the favorites only.
  /// </summary>
  public interface IFavoriteSchemaObject
  {
    bool IsFavorite { get; }
  }

  /// <summary>
  /// The tables or fields list of the browser: a multi-select tree of schema objects that filters
  /// its top items by a search string and, on request, to the favorites.
  /// </summary>
  [Obfuscation(Exclude = true)]
  public class SchemaObjectSelectionList : JetTreeView
  {
    public static readonly DependencyProperty SearchStringProperty = DependencyProperty.Register(nameof(SearchString), typeof(string), typeof(SchemaObjectSelectionList), new FrameworkPropertyMetadata(null, FilterChanged));
    public static readonly DependencyProperty ShowFavoritesProperty = DependencyProperty.Register(nameof(ShowFavorites), typeof(bool), typeof(SchemaObjectSelectionList), new FrameworkPropertyMetadata(false, FilterChanged));
    public static readonly RoutedEvent SearchStringFilteredEvent = EventManager.RegisterRoutedEvent(nameof(SearchStringFiltered), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SchemaObjectSelectionList));
    public static readonly RoutedEvent FavoritesFilteredEvent = EventManager.RegisterRoutedEvent(nameof(FavoritesFiltered), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SchemaObjectSelectionList));
    public static readonly RoutedEvent FavoritesUnfilteredEvent = EventManager.RegisterRoutedEvent(nameof(FavoritesUnfiltered), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SchemaObjectSelectionList));

    public event RoutedEventHandler SearchStringFiltered
    {
      add => AddHandler(SearchStringFilteredEvent, value);
      remove => RemoveHandler(SearchStringFilteredEvent, value);
    }

    public event RoutedEventHandler FavoritesFiltered
    {
      add => AddHandler(FavoritesFilteredEvent, value);
      remove => RemoveHandler(FavoritesFilteredEvent, value);
    }

    public event RoutedEventHandler FavoritesUnfiltered
    {
      add => AddHandler(FavoritesUnfilteredEvent, value);
      remove => RemoveHandler(FavoritesUnfilteredEvent, value);
    }

    public string SearchString
    {
      get => (string)GetValue(SearchStringProperty);
      set => SetValue(SearchStringProperty, value);
    }

    public bool ShowFavorites
    {
      get => (bool)GetValue(ShowFavoritesProperty);
      set => SetValue(ShowFavoritesProperty, value);
    }

    /// <summary>
    /// The selected schema objects, in the order they were selected.
    /// </summary>
    public new IEnumerable<ISelectableSchemaObject> SelectedItems =>
      base.SelectedItems?.OfType<ISelectableSchemaObject>() ?? Enumerable.Empty<ISelectableSchemaObject>();

    /// <summary>
    /// What the drag window shows while the selection is dragged: the selected display names.
    /// </summary>
    public FrameworkElement DragItemVisual =>
      new TextBlock { Text = string.Join(Environment.NewLine, SelectedItems.Select(item => item.DisplayName)), Margin = new Thickness(4) };

    private static void FilterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      var list = (SchemaObjectSelectionList)sender;
      string search = list.SearchString;
      bool favorites = list.ShowFavorites;
      list.Items.Filter = string.IsNullOrEmpty(search) && !favorites
        ? null
        : item => (string.IsNullOrEmpty(search) || ((item as ISelectableSchemaObject)?.DisplayName?.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) ?? -1) >= 0)
                  && (!favorites || (item as IFavoriteSchemaObject)?.IsFavorite == true);
      if (e.Property == SearchStringProperty)
      {
        list.RaiseEvent(new RoutedEventArgs(SearchStringFilteredEvent));
      }
      else
      {
        list.RaiseEvent(new RoutedEventArgs(favorites ? FavoritesFilteredEvent : FavoritesUnfilteredEvent));
      }
    }
  }
}
