/*
 * Hosts a DataGrid of table relations with two equal-width text columns bound to each row's
 * RelatedTable and RelatedField. It also exposes an Expanded flag that bindings update two-way.
 * The callback sends every change of Expanded back through the CLR setter, so changes from
 * bindings and from code both raise the same notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GartaDex.Resources;

namespace Telrirex.Browser.Views.Nav
{
    /// <summary>
    /// Interaction logic for NavFieldTableRelationsControl.xaml
    /// </summary>
    public partial class NavFieldTableRelationsControl : UserControl
    {
        public bool Expanded
        {
            get { return Convert.ToBoolean(GetValue(ExpandedProperty)); }
            set
            {
                SetValue(ExpandedProperty, value);
                // The old value is given as the negation of the new one, which is the only other
                // state a bool can hold.
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(ExpandedProperty, !value, value));
            }
        }

        public NavFieldTableRelationsControl()
        {
            InitializeComponent();

            var relatedTableColumn = new DataGridTextColumn();
            relatedTableColumn.Header = StringResources.RelatedTableCaption;
            relatedTableColumn.Binding = new Binding("RelatedTable");
            // Both columns use a star weight of 1, so they split the grid width half and half.
            relatedTableColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);

            var relatedFieldColumn = new DataGridTextColumn();
            relatedFieldColumn.Header = StringResources.RelatedFieldCaption;
            relatedFieldColumn.Binding = new Binding("RelatedField");
            relatedFieldColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);

            // The columns are added in code after InitializeComponent, so the table column comes
            // before the field column.
            TableRelationsDataGrid.Columns.Add(relatedTableColumn);
            TableRelationsDataGrid.Columns.Add(relatedFieldColumn);
        }

        public static readonly DependencyProperty ExpandedProperty = DependencyProperty.Register("Expanded", typeof(bool), typeof(NavFieldTableRelationsControl),
                                                           new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                           new PropertyChangedCallback(PropertyChangedCallBack)));
        private static void PropertyChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var view = sender as NavFieldTableRelationsControl;

            if (view != null && e.Property.Name == "Expanded")
            {
                // The nested SetValue stores a value equal to the current one, so WPF does not run
                // this callback again.
                view.Expanded = Convert.ToBoolean(e.NewValue);
            }
        }
    }
}
