using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using TalbeTia.UI;
using TalbeTia.UI.Controls;
using Telrirex.Data;
using Telrirex.Framework;
using GartaDex;

namespace Telrirex.Browser.TopHat.ViewModels
{
    /// <summary>
    /// A data source of this browser: the browser's data source view model, with the source kinds
    /// that change what a drag or a drilldown may do.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class DataSourceViewModel : Telrirex.Browser.ViewModels.DataSourceViewModel
    {
        public DataSourceViewModel(Telrirex.Data.Shared.DataSourceInfo info)
            : base(info)
        {
        }

        public bool IsCube => Type == DataSourceType.Cube;

        public bool IsCloudConnector => Type == DataSourceType.CloudConnector;
    }

    /// <summary>
    /// A table of the tables list. Its fields come from the data source the tables were listed
    /// from, as this browser's field view models.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class TableViewModel : Telrirex.Browser.ViewModels.TableViewModel, ISelectableSchemaObject, IFavoriteSchemaObject
    {
        private bool myIsSelected;

        public TableViewModel(TableInfo table, IJetDataSource dataSource, string companyName)
            : base(table, dataSource.Info.Name, companyName)
        {
            DataSource = dataSource;
        }

        public bool IsSelected
        {
            get => myIsSelected;
            set
            {
                if (myIsSelected != value)
                {
                    myIsSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// The tables list is flat: a table has no child nodes.
        /// </summary>
        public ObservableCollection<ISelectableSchemaObject> Children { get; } = new ObservableCollection<ISelectableSchemaObject>();

        /// <summary>
        /// What the details pane shows for the table.
        /// </summary>
        public object Details => this;

        private IJetDataSource DataSource { get; }

        protected override List<Telrirex.Browser.ViewModels.FieldViewModel> GetFields()
        {
            DataSourceManager.Instance.OpenDataSource(DataSource);
            try
            {
                var fields = Table.Fields.OrderBy(field => field.DisplayName)
                    .Select(field => (Telrirex.Browser.ViewModels.FieldViewModel)new FieldViewModel(
                        DataSourceName, CompanyName, Name, DropCaption, field, DataSource.Schema.FieldIsNumeric(field)))
                    .ToList();
                // Keeps the favorite fields list in step when a field's favorite mark changes.
                fields.ForEach(field => field.PropertyChanged += Field_PropertyChanged);
                FieldsLoaded = true;
                return fields;
            }
            finally
            {
                DataSource.Close();
            }
        }
    }

    /// <summary>
    /// A field of the fields list; a field with child nodes is a parent node, which adds no name
    /// of its own to a drop.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class FieldViewModel : Telrirex.Browser.ViewModels.FieldViewModel, ISelectableSchemaObject, IFavoriteSchemaObject
    {
        private bool myIsSelected;

        public FieldViewModel(string dataSourceName, string companyName, string tableName, string tableDropCaption, Telrirex.Data.FieldInfo field, bool isNumeric)
            : base(dataSourceName, companyName, tableName, tableDropCaption, field, isNumeric)
        {
        }

        public bool IsSelected
        {
            get => myIsSelected;
            set
            {
                if (myIsSelected != value)
                {
                    myIsSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public ObservableCollection<ISelectableSchemaObject> Children { get; } = new ObservableCollection<ISelectableSchemaObject>();

        public bool HasChildren => Children.Count > 0;

        /// <summary>
        /// What the details pane shows for the field: the field with its sample values.
        /// </summary>
        public object Details => this;
    }
}
