/*
 * Wraps each offered data source name in a selectable item that starts ticked, then answers from
 * those items which names are ticked and whether any is. SelectedDataSources and CanAccept hold no
 * state of their own and are recomputed from each item's IsSelected on every read, and the window
 * checks CanAccept before accepting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GartaDex;

namespace TalbeTia.UI.ViewModels
{
    /// <summary>
    /// The data source names offered for import or export, each with a tick; all start ticked.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ImportExportDataSourcesViewModel : ViewModelBase
    {
        public ImportExportDataSourcesViewModel(IEnumerable<string> dataSourceNames)
        {
            // The names are read once here, so an empty sequence leaves CanAccept false until
            // items are added.
            DataSources = dataSourceNames.Select(name => new SelectableDataSourceViewModel(name) { IsSelected = true }).ToList();
        }

        public List<SelectableDataSourceViewModel> DataSources { get; }

        /// <summary>
        /// The ticked names, in the order offered.
        /// </summary>
        public string[] SelectedDataSources => DataSources.Where(dataSource => dataSource.IsSelected).Select(dataSource => dataSource.Name).ToArray();

        public bool CanAccept => DataSources.Any(dataSource => dataSource.IsSelected);
    }

    [Obfuscation(Exclude = true)]
    public class SelectableDataSourceViewModel : ViewModelBase
    {
        private bool myIsSelected;

        public SelectableDataSourceViewModel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsSelected
        {
            get => myIsSelected;
            set
            {
                myIsSelected = value;
                OnPropertyChanged();
            }
        }
    }
}
