// Stands in for Xceed DataGrid for WPF (Xceed.Wpf.DataGrid, not served on NuGet): the grid control, its cells and
// the virtualizing collection view with the query events the drilldown grids answer. Called members only; the view
// asks its handlers for the count and the items, as the grid does when it shows rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;

namespace Xceed.Wpf.DataGrid
{
    public enum AutoFilterMode { None, And, Or }

    public class DataGridControl : System.Windows.Controls.Primitives.Selector { }

    public class ColumnBase : ContentControl
    {
        public string FieldName { get; set; }
        public DataGridControl DataGridControl { get; set; }
    }

    public class Column : ColumnBase { }

    public class DataCell : ContentControl
    {
        public string FieldName { get; set; }
        public ColumnBase ParentColumn { get; set; }
    }

    public class DataGridItemProperty
    {
        public DataGridItemProperty(string name, Type dataType)
        {
            Name = name;
            DataType = dataType;
        }

        public string Name { get; }
        public Type DataType { get; }
    }

    public class DataGridGroupInfo
    {
        public DataGridGroupInfo(string propertyName, object value)
        {
            PropertyName = propertyName;
            Value = value;
        }

        public string PropertyName { get; }
        public object Value { get; }
    }

    public class GroupNameCountPair
    {
        public GroupNameCountPair(object name, int itemCount)
        {
            Name = name;
            ItemCount = itemCount;
        }

        public object Name { get; }
        public int ItemCount { get; }
    }

    public class AsyncQueryInfo
    {
        public AsyncQueryInfo(int startIndex, int requestedItemCount)
        {
            StartIndex = startIndex;
            RequestedItemCount = requestedItemCount;
        }

        public int StartIndex { get; }
        public int RequestedItemCount { get; }
        public object Error { get; set; }
        public object[] Items { get; private set; }

        /// <summary>
        /// Only keeps the items, and GetItems reads them as soon as the handlers return, so a
        /// handler must call this before it returns. In Xceed, EndQuery may come later and the view
        /// fills in the rows then.
        /// </summary>
        public void EndQuery(object[] items)
        {
            Items = items;
        }
    }

    public class QueryItemCountEventArgs : EventArgs
    {
        public QueryItemCountEventArgs(DataGridVirtualizingCollectionView view, IEnumerable<DataGridGroupInfo> groupPath)
        {
            CollectionView = view;
            GroupPath = groupPath;
        }

        public DataGridVirtualizingCollectionView CollectionView { get; }
        public IEnumerable<DataGridGroupInfo> GroupPath { get; }
        public int Count { get; set; }
    }

    public class QueryItemsEventArgs : EventArgs
    {
        public QueryItemsEventArgs(DataGridVirtualizingCollectionView view, IEnumerable<DataGridGroupInfo> groupPath, AsyncQueryInfo asyncQueryInfo)
        {
            CollectionView = view;
            GroupPath = groupPath;
            AsyncQueryInfo = asyncQueryInfo;
        }

        public DataGridVirtualizingCollectionView CollectionView { get; }
        public IEnumerable<DataGridGroupInfo> GroupPath { get; }
        public AsyncQueryInfo AsyncQueryInfo { get; }
    }

    public class QueryGroupsEventArgs : EventArgs
    {
        public QueryGroupsEventArgs(DataGridVirtualizingCollectionView view, IEnumerable<DataGridGroupInfo> groupPath, string childGroupPropertyName)
        {
            CollectionView = view;
            GroupPath = groupPath;
            ChildGroupPropertyName = childGroupPropertyName;
        }

        public DataGridVirtualizingCollectionView CollectionView { get; }
        public IEnumerable<DataGridGroupInfo> GroupPath { get; }
        public string ChildGroupPropertyName { get; }
        public List<GroupNameCountPair> ChildGroupNameCountPairs { get; } = new List<GroupNameCountPair>();
    }

    public class QueryAutoFilterDistinctValuesEventArgs : EventArgs
    {
        public QueryAutoFilterDistinctValuesEventArgs(DataGridItemProperty itemProperty)
        {
            ItemProperty = itemProperty;
        }

        public DataGridItemProperty ItemProperty { get; }
        public List<object> DistinctValues { get; } = new List<object>();
    }

    /// <summary>
    /// Not a WPF CollectionView here, so the view models that hold one also load where WPF is missing; the grid
    /// enumerates it, which asks the handlers for the count and then for all items.
    /// </summary>
    public class DataGridVirtualizingCollectionView : System.Windows.Threading.DispatcherObject, IEnumerable
    {
        /// <summary>
        /// This stub ignores all four arguments, so page size and the realized-item limit change
        /// nothing, unlike Xceed, which pages by them.
        /// </summary>
        public DataGridVirtualizingCollectionView(object sourceSchema, bool autoCreateItemProperties, int pageSize, int maxRealizedItemCount)
        {
        }

        public AutoFilterMode AutoFilterMode { get; set; }
        public Dictionary<string, IList> AutoFilterValues { get; } = new Dictionary<string, IList>();
        public ObservableCollection<DataGridItemProperty> ItemProperties { get; } = new ObservableCollection<DataGridItemProperty>();

        public List<SortDescription> SortDescriptions { get; } = new List<SortDescription>();
        public ObservableCollection<object> GroupDescriptions { get; } = new ObservableCollection<object>();

        /// <summary>
        /// Does nothing in this stub, unlike Xceed's view, which queries its handlers again on
        /// Refresh.
        /// </summary>
        public void Refresh()
        {
        }

        public IEnumerator GetEnumerator()
        {
            return (GetItems(0, GetItemCount()).Items ?? new object[0]).GetEnumerator();
        }

        public event EventHandler<QueryItemCountEventArgs> QueryItemCount;
        public event EventHandler<QueryItemsEventArgs> QueryItems;
        public event EventHandler<QueryGroupsEventArgs> QueryGroups;
        /// <summary>
        /// This stub never raises QueryGroups or QueryAutoFilterDistinctValues, so grouping and
        /// auto-filter handlers do not run.
        /// </summary>
        public event EventHandler<QueryAutoFilterDistinctValuesEventArgs> QueryAutoFilterDistinctValues;

        /// <summary>Asks the handlers for the number of items, as the grid does before it shows rows.</summary>
        public int GetItemCount(params DataGridGroupInfo[] groupPath)
        {
            var args = new QueryItemCountEventArgs(this, groupPath);
            QueryItemCount?.Invoke(this, args);
            return args.Count;
        }

        /// <summary>Asks the handlers for one page of items, as the grid does when it scrolls.</summary>
        public AsyncQueryInfo GetItems(int startIndex, int count, params DataGridGroupInfo[] groupPath)
        {
            var info = new AsyncQueryInfo(startIndex, count);
            QueryItems?.Invoke(this, new QueryItemsEventArgs(this, groupPath, info));
            return info;
        }
    }
}
