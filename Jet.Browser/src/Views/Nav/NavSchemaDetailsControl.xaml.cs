/*
 * Keeps five boolean expand/collapse flags for table and field details as WPF dependency
 * properties. Each defaults to false and is registered with two-way binding by default, so a bound
 * source receives changes made on the control. Each CLR wrapper writes through SetValue and then
 * calls OnPropertyChanged with event arguments it builds itself. A single static callback is
 * registered on all five properties. When WPF reports a change, the callback compares the
 * property's registered name against its case labels and, on a match, assigns the new value
 * through the corresponding wrapper.
 */
using System;
using System.Windows;

using Telrirex.Data;
using Telrirex.Services.Client;

namespace Telrirex.Browser.Views.Nav
{
  internal partial class NavSchemaDetailsControl
  {
    #region Static members

    /// <summary>
    /// Defaults to false. BindsTwoWayByDefault makes a binding to this property two-way unless the
    /// binding states its own Mode.
    /// </summary>
    public static readonly DependencyProperty Table_KeysExpandedProperty = DependencyProperty.Register("Table_KeysExpanded", typeof(bool), typeof(NavSchemaDetailsControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallBack));

    public static readonly DependencyProperty Table_TableRelationsExpandedProperty = DependencyProperty.Register("Table_TableRelationsExpanded", typeof(bool), typeof(NavSchemaDetailsControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallBack));

    public static readonly DependencyProperty Field_CalcFormulaExpandedProperty = DependencyProperty.Register("Field_CalcFormulaExpanded", typeof(bool), typeof(NavSchemaDetailsControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallBack));

    public static readonly DependencyProperty Field_UsedFieldsExpandedProperty = DependencyProperty.Register("Field_UsedFieldsExpanded", typeof(bool), typeof(NavSchemaDetailsControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallBack));

    public static readonly DependencyProperty Field_TableRelationsExpandedProperty = DependencyProperty.Register("Field_TableRelationsExpanded", typeof(bool), typeof(NavSchemaDetailsControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallBack));

    #endregion // Static members

    #region Instance members (public)

    public bool Table_KeysExpanded
    {
      // GetValue returns a boxed object, which Convert.ToBoolean unboxes; it would yield false for
      // null.
      get { return Convert.ToBoolean(GetValue(Table_KeysExpandedProperty)); }
      set
      {
        SetValue(Table_KeysExpandedProperty, value);
        // The event arguments are built here rather than taken from WPF, and the old value is
        // assumed to be the negation of the new one. For example, assigning true reports a change
        // from false to true even when the property already held true.
        OnPropertyChanged(new DependencyPropertyChangedEventArgs(Table_KeysExpandedProperty, !value, value));
      }
    } // EndProp: Table_KeysExpanded

    /// <summary>Expanded mode of the table's child table relations</summary>
    public bool Table_TableRelationsExpanded
    {
      get { return Convert.ToBoolean(GetValue(Table_TableRelationsExpandedProperty)); }
      set
      {
        SetValue(Table_TableRelationsExpandedProperty, value);
        OnPropertyChanged(new DependencyPropertyChangedEventArgs(Table_TableRelationsExpandedProperty, !value, value));
      }
    }

    /// <summary>Expanded mode of a field's calculation formula</summary>
    public bool Field_CalcFormulaExpanded
    {
      get { return Convert.ToBoolean(GetValue(Field_CalcFormulaExpandedProperty)); }
      set
      {
        SetValue(Field_CalcFormulaExpandedProperty, value);
        OnPropertyChanged(new DependencyPropertyChangedEventArgs(Field_CalcFormulaExpandedProperty, !value, value));
      }
    }

    /// <summary>Expanded mode of the used fields for the field's calculation formula</summary>
    public bool Field_UsedFieldsExpanded
    {
      get { return Convert.ToBoolean(GetValue(Field_UsedFieldsExpandedProperty)); }
      set
      {
        SetValue(Field_UsedFieldsExpandedProperty, value);
        OnPropertyChanged(new DependencyPropertyChangedEventArgs(Field_UsedFieldsExpandedProperty, !value, value));
      }
    }

    /// <summary>Expanded mode of a field's table relations</summary>
    public bool Field_TableRelationsExpanded
    {
      get { return Convert.ToBoolean(GetValue(Field_TableRelationsExpandedProperty)); }
      set
      {
        SetValue(Field_TableRelationsExpandedProperty, value);
        OnPropertyChanged(new DependencyPropertyChangedEventArgs(Field_TableRelationsExpandedProperty, !value, value));
      }
    }

    #endregion // Instance members (public)

    #region Constructors/Destructors

    /// <summary>Standard constructor</summary>
    public NavSchemaDetailsControl() { InitializeComponent(); }

    #endregion // Constructors/Destructors
    #region Event handlers

    /// <summary>
    /// WPF invokes this after the effective value of any of the five properties changes, for
    /// instance when a two-way binding pushes a new value from its source. Senders of another type
    /// are ignored; otherwise e.Property.Name selects the wrapper to assign.
    /// </summary>
    private static void PropertyChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      NavSchemaDetailsControl yAsSchemaDetailsControl = sender as NavSchemaDetailsControl;
      if (yAsSchemaDetailsControl != null)
        switch (e.Property.Name)
        {
          case "Table_TableKeysExpanded":
            yAsSchemaDetailsControl.Table_KeysExpanded = Convert.ToBoolean(e.NewValue);
            break;
          case "Table_TableRelationsExpanded":
            // Going through the wrapper stores the same value again, which WPF treats as no
            // change. The wrapper then raises OnPropertyChanged once more with its own arguments.
            yAsSchemaDetailsControl.Table_TableRelationsExpanded = Convert.ToBoolean(e.NewValue);
            break;
          case "Field_CalcFormulaExpanded":
            yAsSchemaDetailsControl.Field_CalcFormulaExpanded = Convert.ToBoolean(e.NewValue);
            break;
          case "Field_UsedFieldsExpanded":
            yAsSchemaDetailsControl.Field_UsedFieldsExpanded = Convert.ToBoolean(e.NewValue);
            break;
          case "Field_TableRelationsExpanded":
            yAsSchemaDetailsControl.Field_TableRelationsExpanded = Convert.ToBoolean(e.NewValue);
            break;
        } // EndSwitch: e.Property.Name
    } // EndMethod: PropertyChangedCallBack

    #endregion // Event handlers
  } // EndClass: NavSchemaDetailsControl
} // EndNameSpace: Jet.Browser.Views.Nav
