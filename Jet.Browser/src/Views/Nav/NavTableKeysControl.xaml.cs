/*
 * Code-behind for a control that lists table keys in a DataGrid and exposes an Expanded flag.
 * Expanded binds two-way by default, so bound view-model state and the control stay in step. The
 * constructor adds the grid's single text column in code after InitializeComponent, and the change
 * callback routes each new Expanded value back through the CLR setter.
 */
namespace Telrirex.Browser.Views.Nav
{
	using System;
	using System.Windows;
	using GartaDex.Resources;

	public partial class NavTableKeysControl
	{
		#region Dependency Properties

		public static readonly DependencyProperty ExpandedProperty =
			DependencyProperty.Register("Expanded", typeof(bool), typeof(NavTableKeysControl),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
			new PropertyChangedCallback(PropertyChangedCallBack)));

		#endregion Dependency Properties

		#region Properties

		public bool Expanded
		{
			get => Convert.ToBoolean(GetValue(ExpandedProperty));
			set
			{
				SetValue(ExpandedProperty, value);
				// The old value is assumed to be the negation of the new one, so setting true
				// reports false to true even if it was already true.
				this.OnPropertyChanged(new DependencyPropertyChangedEventArgs(ExpandedProperty, !value, value));
			}
		}

		#endregion Properties

		#region Constructor

		public NavTableKeysControl()
		{
			InitializeComponent();

			System.Windows.Controls.DataGridTextColumn column = new System.Windows.Controls.DataGridTextColumn();
			column.Header = StringResources.KeyCaption;
			column.Binding = new System.Windows.Data.Binding("KeyFields");
			// One star unit gives this column all the width left in the grid.
			column.Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Star);
			this.KeysDataGrid.Columns.Add(column);
		}

		#endregion Constructor

		private static void PropertyChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is NavTableKeysControl navTableKeysControl && e.Property.Name == "Expanded")
			{
				// SetValue with an unchanged value does not re-fire this callback, so this only
				// adds the OnPropertyChanged notification and does not recurse.
				navTableKeysControl.Expanded = Convert.ToBoolean(e.NewValue);
			}
		}
	}
}
