/*
 * A WPF panel that shows a table's relations in a three-column grid. It fills the grid from the
 * data context's TableRelations only while the Expanded dependency property is true. Changes to
 * Expanded made through bindings reach the static callback, which re-enters the CLR setter. Both
 * the setter and the data-context handler end in UpdateTableRelations, which swaps the grid's
 * items source.
 */
namespace Telrirex.Browser.Views.Nav
{
	using System;
	using System.Windows;
	using Telrirex.Browser.ViewModels.Nav;	
	using GartaDex.Resources;

	public partial class NavTableRelationsControl
	{
		#region Dependency Properties

		/// <summary>
		/// Defaults to false and binds two-way by default, so a bound source is updated when the
		/// control's value changes.
		/// </summary>
		public static readonly DependencyProperty ExpandedProperty =
			DependencyProperty.Register("Expanded", typeof(bool), typeof(NavTableRelationsControl),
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
				// The old value is given as !value, so listeners receive a change notice even when
				// the stored value did not actually change.
				this.OnPropertyChanged(new DependencyPropertyChangedEventArgs(ExpandedProperty, !value, value));
				// Relations are loaded only when the section is expanded, so collapsed panels
				// never read them.
				this.UpdateTableRelations();
			}
		}

		#endregion Properties

		#region Constructor

		public NavTableRelationsControl()
		{
			InitializeComponent();

			System.Windows.Controls.DataGridTextColumn relatedTableColumn = new System.Windows.Controls.DataGridTextColumn();
			relatedTableColumn.Header = StringResources.RelatedTableCaption;
			relatedTableColumn.Binding = new System.Windows.Data.Binding("RelatedTable");
			// Each of the three columns has star weight 1, so each gets one third of the grid's
			// width.
			relatedTableColumn.Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Star);

			System.Windows.Controls.DataGridTextColumn fieldColumn = new System.Windows.Controls.DataGridTextColumn();
			fieldColumn.Header = StringResources.FieldCaption;
			fieldColumn.Binding = new System.Windows.Data.Binding("Field");
			fieldColumn.Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Star);

			System.Windows.Controls.DataGridTextColumn relatedFieldColumn = new System.Windows.Controls.DataGridTextColumn();
			relatedFieldColumn.Header = StringResources.RelatedFieldCaption;
			relatedFieldColumn.Binding = new System.Windows.Data.Binding("RelatedField");
			relatedFieldColumn.Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Star);

			// The order of these calls is the display order: related table, field, related field.
			this.TableRelationsDataGrid.Columns.Add(relatedTableColumn);
			this.TableRelationsDataGrid.Columns.Add(fieldColumn);
			this.TableRelationsDataGrid.Columns.Add(relatedFieldColumn);
		}

		#endregion Constructor

		#region PropertyChangedCallBack

		private static void PropertyChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			// When Expanded is set from code, the setter's SetValue raises this callback. The
			// setter then runs again, but its inner SetValue stores an equal value and raises no
			// further callback. As a result, UpdateTableRelations runs twice.
			if (sender is NavTableRelationsControl navTableRelationsControl && e.Property.Name == "Expanded")
			{
				// Routes binding-driven changes through the setter so expanding via the toggle
				// button also loads relations.
				navTableRelationsControl.Expanded = Convert.ToBoolean(e.NewValue);
			}
		}

		#endregion PropertyChangedCallBack

		#region UpdateTableRelations

		/// <summary>
		/// Collapsing or switching to a non-table data context leaves the previous items source in
		/// place.
		/// </summary>
		private void UpdateTableRelations()
		{
			if (this.Expanded == true)
			{
				if (this.DataContext is Telrirex.Browser.ViewModels.Nav.NavTableViewModel tableViewModel)
				{
					this.TableRelationsDataGrid.ItemsSource = tableViewModel.TableRelations;
				}
			}
		}

		#endregion UpdateTableRelations

		private void TableRelationsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Reloads relations for the new data context, but this has an effect only while
			// Expanded is true.
			this.UpdateTableRelations();
		}
	}
}
