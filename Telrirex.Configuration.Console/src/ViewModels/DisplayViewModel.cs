using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using GartaDex;

namespace Telrirex.Configuration.Console.ViewModels
{
    /// <summary>
    /// This is a view model of the display settings for the data source grid.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class DisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// The back field for the 'Personal Data Sources' check box.
        /// </summary>
        private bool myPersonalDataSources;

        /// <summary>
        /// Gets or sets a value indicating whether personal data sources should be displayed.
        /// </summary>
        public bool PersonalDataSources
        {
            get { return myPersonalDataSources; }
            set
            {
                if (myPersonalDataSources != value)
                {
                    myPersonalDataSources = value;
                    OnPropertyChanged("PersonalDataSources");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are any personal data sources.
        /// </summary>
        public bool HasPersonalDataSources
        {
            get { return DataSources.Any(ds => !ds.IsShared); }
        }

        /// <summary>
        /// Gets a value indicating whether there are any shared data sources.
        /// </summary>
        public bool HasSharedDataSources
        {
            get { return DataSources.Any(ds => ds.IsShared); }
        }

        /// <summary>
        /// Gets or sets the data sources.
        /// </summary>
        private ObservableCollection<DataSourceViewModel> DataSources { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayViewModel"/> class.
        /// </summary>
        /// <param name="dataSources">The data sources.</param>
        public DisplayViewModel(ObservableCollection<DataSourceViewModel> dataSources)
        {
            DataSources = dataSources;

            // We start by displaying the shared data sources; however,
            // if there are none, but there are personal data sources, we want
            // to display them instead
            if (!HasSharedDataSources && HasPersonalDataSources)
            {
                // Personal sources are shown at the start only when there are no shared sources
                // but at least one personal one. With none of either, shared stays selected.
                PersonalDataSources = true;
            }

            DataSources.CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e)
            {
                // Only Add and Remove refresh the flags; Replace, Move and Reset do not, so a
                // cleared collection leaves the flags unchanged.
                if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
                {
                    TelrirexLogger.Instance.Log(() => "Adding or removing a data source...");
                    Update();
                }
            };
        }

        /// <summary>
        /// Update the view model when the data source collection has changed.
        /// </summary>
        public void Update()
        {
            TelrirexLogger.Instance.Log();

            // Both flags are computed on every read, so raising the change is all that is needed
            // to refresh them.
            OnPropertyChanged("HasPersonalDataSources");
            OnPropertyChanged("HasSharedDataSources");
        }
    }
}
