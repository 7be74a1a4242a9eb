/*
 * Builds the columns of two data grids in code: one grid for shared data sources and one for
 * personal data sources. When the DataContext becomes a DataSourceUsersManagerViewModel, the
 * columns of both grids are cleared, each grid gets name and domain columns, and then each data
 * source adds one column to one grid, chosen by IsShared. Shared columns hold check boxes and
 * personal columns hold radio buttons. Each of these cells binds into the row's
 * DataSourceUserPairings by the source's position in viewModel.DataSources, so both lists must use
 * the same order. Rows for group identities in the personal grid are hidden when the grid loads
 * and as each later row loads.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Security;
using Telrirex.Configuration.Console.ViewModels;
using Telrirex.Configuration.Console.Resources;
using GartaDex;

namespace Telrirex.Configuration.Console.Views
{
	internal partial class DataSourceUsersControl : UserControl
	{
		/// <summary>
		/// This resource key is looked up with TryFindResource; if the key is missing, the lookup
		/// gives null and the header keeps the default style.
		/// </summary>
		const string ColumnHeaderTextBlockStyle = "ColumnHeaderTextBlockStyle";

		public DataSourceUsersControl()
		{
			InitializeComponent();
			// Columns are not built here; they wait for a DataContext of the right type.
			DataContextChanged += DataSourceUsersControl_DataContextChanged;
			// LoadingRow covers rows that are created after the Loaded pass, for example when the
			// user scrolls virtualized rows into view.
			DataSourceUserGridPersonal.LoadingRow += DataSourceUserGridPersonal_LoadingRow;
		}

		private void DataSourceUserGridPersonal_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			// Both branches assign Visibility, so a row's visibility always follows its current
			// item rather than any value it had before.
			e.Row.Visibility = e.Row.Item is DataSourceUserPairingsViewModel pairings && pairings.IsGroupIdentity
				? Visibility.Collapsed
				: Visibility.Visible;
		}

		/// <summary>
		/// Existing columns are cleared first, so each DataContext change that yields a
		/// DataSourceUsersManagerViewModel rebuilds the full set of columns in both grids.
		/// </summary>
		void DataSourceUsersControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			JetLogger.Instance.Log();

			// For any other DataContext, including null, the existing columns are left as they
			// are.
			if (DataContext is DataSourceUsersManagerViewModel viewModel)
			{
				// Both grids are cleared first, so that a repeated DataContext change does not add
				// the same columns twice.
				DataSourceUserGridShared.Columns.Clear();
				DataSourceUserGridPersonal.Columns.Clear();
                // Each of the four fixed columns gets its own factory and template. A missing cell
                // style resource sets Style to null.
                var sharedUserFactory = new FrameworkElementFactory(typeof(TextBlock));
                sharedUserFactory.SetBinding(TextBlock.TextProperty, new Binding("UserName"));
                sharedUserFactory.SetValue(FrameworkElement.StyleProperty, TryFindResource("CellTextBlockStyle"));
                // A template column has no binding of its own to sort by, so SortMemberPath is
                // what makes sorting on the name possible.
                var sharedUserColumn = new DataGridTemplateColumn
                {
			        IsReadOnly = true,
                    Header = new TextBlock
                    {
                        Text = ConsoleResources.IdentityNameColumnHeader,
                        Style = (Style)TryFindResource(ColumnHeaderTextBlockStyle)
                    },
                    CellTemplate = new DataTemplate
                    {
                        VisualTree = sharedUserFactory
                    },
                    SortMemberPath = "UserName"
                };

                var sharedDomainFactory = new FrameworkElementFactory(typeof(TextBlock));
                sharedDomainFactory.SetBinding(TextBlock.TextProperty, new Binding("Domain"));
                sharedDomainFactory.SetValue(FrameworkElement.StyleProperty, TryFindResource("CellTextBlockStyle"));
                var sharedDomainColumn = new DataGridTemplateColumn
                {
			        IsReadOnly = true,
                    Header = new TextBlock
                    {
                        Text = ConsoleResources.DomainColumnHeader,
                        Style = (Style)TryFindResource(ColumnHeaderTextBlockStyle)
                    },
                    CellTemplate = new DataTemplate
                    {
                        VisualTree = sharedDomainFactory
                    },
                    SortMemberPath = "Domain"
                };

                // The name and domain columns are added first, so they come before the data source
                // columns that AddDataSourceColumns appends.
                DataSourceUserGridShared.Columns.Add(sharedUserColumn);
                DataSourceUserGridShared.Columns.Add(sharedDomainColumn);

                var personalUserFactory = new FrameworkElementFactory(typeof(TextBlock));
                personalUserFactory.SetBinding(TextBlock.TextProperty, new Binding("UserName"));
                personalUserFactory.SetValue(FrameworkElement.StyleProperty, TryFindResource("CellTextBlockStyle"));
                var personalUserColumn = new DataGridTemplateColumn
                {
			        IsReadOnly = true,
                    Header = new TextBlock
                    {
                        Text = ConsoleResources.IdentityNameColumnHeader,
                        Style = (Style)TryFindResource(ColumnHeaderTextBlockStyle)
                    },
                    CellTemplate = new DataTemplate
                    {
                        VisualTree = personalUserFactory
                    },
                    SortMemberPath = "UserName"
                };

                var personalDomainFactory = new FrameworkElementFactory(typeof(TextBlock));
                personalDomainFactory.SetBinding(TextBlock.TextProperty, new Binding("Domain"));
                personalDomainFactory.SetValue(FrameworkElement.StyleProperty, TryFindResource("CellTextBlockStyle"));
                var personalDomainColumn = new DataGridTemplateColumn
                {
			        IsReadOnly = true,
                    Header = new TextBlock
                    {
                        Text = ConsoleResources.DomainColumnHeader,
                        Style = (Style)TryFindResource(ColumnHeaderTextBlockStyle)
                    },
                    CellTemplate = new DataTemplate
                    {
                        VisualTree = personalDomainFactory
                    },
                    SortMemberPath = "Domain"
                };

                DataSourceUserGridPersonal.Columns.Add(personalUserColumn);
                DataSourceUserGridPersonal.Columns.Add(personalDomainColumn);
                AddDataSourceColumns(viewModel);
			}
		}

		/// <summary>
		/// Runs once on Loaded. Only rows whose containers exist at that point are checked here; rows
		/// that are virtualized or generated later are handled as they load.
		/// </summary>
		private void DataSourceUserGridPersonal_OnLoaded(object sender, RoutedEventArgs e)
		{
			JetLogger.Instance.Log();

			// Hide rows for group identities.
			foreach (var item in DataSourceUserGridPersonal.Items)
			{
				// ContainerFromItem gives null for items that have no row yet, and the type
				// pattern skips them.
				if (DataSourceUserGridPersonal.ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row)
				{
					if (item is DataSourceUserPairingsViewModel dataSourceUserPairingsItem &&
						dataSourceUserPairingsItem.IsGroupIdentity)
					{
						row.Visibility = Visibility.Collapsed;
					}
				}
			}
		}

		private void AddDataSourceColumns(DataSourceUsersManagerViewModel viewModel)
		{
			JetLogger.Instance.Log();

			// One counter runs over all sources, shared and personal alike, so i is the position
			// in viewModel.DataSources, not in either grid. For sources [A shared, B personal, C
			// shared], the shared grid binds pairings [0] and [2] and the personal grid binds [1].
			int i = 0;
			// If DataSources is null, no data source columns are added.
			foreach (DataSourceViewModel sourceViewModel in viewModel.DataSources ?? Enumerable.Empty<DataSourceViewModel>())
			{
				DataGridColumn column;
				if (sourceViewModel.IsShared)
				{
					column = CreateSharedDataSourceColumn(sourceViewModel, i);

					DataSourceUserGridShared.Columns.Add(column);
				}
				else
				{
					column = CreatePersonalDataSourceColumn(sourceViewModel, i);

					DataSourceUserGridPersonal.Columns.Add(column);
				}

				i++;
			}
		}

		private DataGridTemplateColumn CreateSharedDataSourceColumn(DataSourceViewModel dataSourceViewModel, int dataSourceIndex)
		{
			JetLogger.Instance.Log(() => $"Data source: {dataSourceViewModel.Name}, data source index: {dataSourceIndex}");

			DataGridTemplateColumn column = new DataGridTemplateColumn();

			column.Header = new TextBlock
			{
				Text = dataSourceViewModel.Name,
				HorizontalAlignment = HorizontalAlignment.Center,
				TextAlignment = TextAlignment.Center,
				TextWrapping = TextWrapping.Wrap,
				Style = (Style)TryFindResource(ColumnHeaderTextBlockStyle)
			};

			FrameworkElementFactory checkbox = new FrameworkElementFactory(typeof(CheckBox));
			// With TwoWay and PropertyChanged, each click is written to CanUseDataSource at once
			// instead of when focus leaves the cell.
			checkbox.SetBinding(CheckBox.IsCheckedProperty, new Binding
			{
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				Path = new PropertyPath($"DataSourceUserPairings[{dataSourceIndex}].CanUseDataSource")
			});
			checkbox.SetValue(CheckBox.HorizontalAlignmentProperty, HorizontalAlignment.Center);
			checkbox.SetValue(CheckBox.HorizontalContentAlignmentProperty, HorizontalAlignment.Center);
			checkbox.SetValue(CheckBox.VerticalAlignmentProperty, VerticalAlignment.Center);
			// The negative left margin moves the centered check box 16 units to the left.
			checkbox.SetValue(MarginProperty, new Thickness(-16, 0, 0, 0));

			DataTemplate template = new DataTemplate();
			template.VisualTree = checkbox;

			column.CellTemplate = template;
			column.Width = DataGridLength.Auto;
			// These columns bind through an indexed path and have no SortMemberPath, so sorting is
			// turned off.
			column.CanUserSort = false;

			return column;
		}

		private DataGridTemplateColumn CreatePersonalDataSourceColumn(DataSourceViewModel dataSourceViewModel, int dataSourceIndex)
		{
			JetLogger.Instance.Log(() => $"Data source: {dataSourceViewModel.Name}, data source index: {dataSourceIndex}");

			DataGridTemplateColumn column = new DataGridTemplateColumn();

			column.Header = new TextBlock
			{
				Text = dataSourceViewModel.Name,
				HorizontalAlignment = HorizontalAlignment.Center,
				TextAlignment = TextAlignment.Center,
				TextWrapping = TextWrapping.Wrap,
				Style = (Style)TryFindResource(ColumnHeaderTextBlockStyle)
			};

			// The template is parsed from XAML text so that each column can get its own GroupName,
			// which is the data source name. Radio buttons with the same GroupName form one group
			// across all rows, so checking one row unchecks the others in that column. Through
			// TwoWay, each change writes back to CanUseDataSource. Two personal sources with the
			// same name would share one group. SecurityElement.Escape stops quotes or angle
			// brackets in a name from breaking the attribute. The doubled braces come out as
			// single ones, so for index 1 the result is {Binding
			// DataSourceUserPairings[1].CanUseDataSource,...}.
			DataTemplate template = (DataTemplate)XamlReader.Parse($@"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
						<RadioButton GroupName=""{SecurityElement.Escape(dataSourceViewModel.Name)}"" HorizontalAlignment=""Center"" VerticalAlignment=""Center"" Margin=""-16,0,0,0""
												 IsChecked=""{{Binding DataSourceUserPairings[{dataSourceIndex}].CanUseDataSource,Mode=TwoWay, UpdateSourceTrigger=PropertyChanged}}""/>
					</DataTemplate>");

			column.CellTemplate = template;
			column.Width = DataGridLength.Auto;
			column.CanUserSort = false;

			return column;
		}
	}
}
