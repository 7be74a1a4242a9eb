/*
 * Holds two boolean expand/collapse flags, for keys and for table relations, as WPF dependency
 * properties that default to false and bind two-way by default. Each wrapper stores the value with
 * SetValue and then raises OnPropertyChanged with arguments it builds itself. A shared static
 * callback maps a reported change by property name back onto the matching wrapper.
 */
using System;
using System.Windows;

using Telrirex.Data;
using Telrirex.Services.Client;

namespace Telrirex.Browser.Views.Nav
{
  internal partial class NavTableDetailsControl
  {
    #region Static members

    /// <summary>
    /// The registered name "KeysExpanded" has to stay equal to the case label in
    /// PropertyChangedCallBack; otherwise the callback stops forwarding changes to the wrapper.
    /// </summary>
    public static readonly DependencyProperty KeysExpandedProperty = DependencyProperty.Register("KeysExpanded", typeof(bool), typeof(NavTableDetailsControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallBack));

    public static readonly DependencyProperty TableRelationsExpandedProperty = DependencyProperty.Register("TableRelationsExpanded", typeof(bool), typeof(NavTableDetailsControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallBack));

    #endregion // Static members

    #region Instance members (public)

    public bool KeysExpanded
    {
      get { return Convert.ToBoolean(GetValue(KeysExpandedProperty)); }
      set
      {
        SetValue(KeysExpandedProperty, value);
        // The old value is given as !value, so assigning false reports a change from true to false
        // regardless of the prior state.
        OnPropertyChanged(new DependencyPropertyChangedEventArgs(KeysExpandedProperty, !value, value));
      }
    }

    public bool TableRelationsExpanded
    {
      get { return Convert.ToBoolean(GetValue(TableRelationsExpandedProperty)); }
      set
      {
        SetValue(TableRelationsExpandedProperty, value);
        OnPropertyChanged(new DependencyPropertyChangedEventArgs(TableRelationsExpandedProperty, !value, value));
      }
    }

    #endregion // Instance members (public)

    #region Constructors/Destructors

    /// <summary>Standard constructor</summary>
    public NavTableDetailsControl() { InitializeComponent(); }

    #endregion // Constructors/Destructors
    #region Event handlers

    /// <summary>
    /// Called by WPF when the effective value of either property changes. If the sender is not this
    /// control type, the as-cast returns null and nothing happens.
    /// </summary>
    private static void PropertyChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      NavTableDetailsControl yAsSchemaDetailsControl = sender as NavTableDetailsControl;
      if (yAsSchemaDetailsControl != null)
        switch (e.Property.Name)
        {
          case "KeysExpanded": yAsSchemaDetailsControl.KeysExpanded = Convert.ToBoolean(e.NewValue); break;
                
          case "TableRelationsExpanded": yAsSchemaDetailsControl.TableRelationsExpanded = Convert.ToBoolean(e.NewValue); break;
        } // EndSwitch: e.Property.Name
    } // EndMethod: PropertyChangedCallBack

    #endregion // Event handlers
  } // EndClass: NavTableDetailsControl
} // EndNameSpace: Jet.Browser.Views.Nav
