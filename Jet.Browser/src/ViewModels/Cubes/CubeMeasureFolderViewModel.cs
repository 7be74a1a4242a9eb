using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Telrirex.Data;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Browser.ViewModels.Cubes
{
    [Obfuscation(Exclude = true)]
    internal class CubeMeasureFolderViewModel : ViewModelBase, ISelectableItem
    {
        private bool myIsFavorite;
        private DrilldownCommand myDrilldownCommand;
        private bool myIsSelected;
        
        public string DisplayName { get; private set; }
        public ObservableCollection<CubeMeasureViewModel> Measures { get; private set; }

        /// <summary>
        /// Indicates whether at least one child CubeMeasureViewModel is marked as one of the user's favorites.
        /// It is only used to populate the favorite measures interface.
        /// </summary>
        public new bool IsFavorite
        {
            // True when any child measure is a favourite; the field written by the setter and by
            // SetFavorite is never read here, so an empty folder always reports false.
            get { return Measures.Any(measure => measure.IsFavorite); }
            set 
            {
                // Setting a folder cascades to every child measure, and each child raises its own
                // IsFavorite change, which CubeViewModel listens to.
                myIsFavorite = value; Measures.ForEach(measure => measure.IsFavorite = value);
                OnPropertyChanged("IsFavorite");
            }
        }

        /// <summary>
        /// Hide the drilldown command for folders.
        /// </summary>
        public new string DrilldownCaption
        {
            get { return StringResources.DrilldownMenuCaption.Replace('&', '_'); }
        }

        /// <summary>
        /// Hide the drilldown command for folders.
        /// </summary>
        public new string DrilldownHotKey
        {
            get { return StringResources.BrowserDrillDownHotKeyCaption; }
        }

        /// <summary>
        /// Hide the drilldown command for folders.
        /// </summary>
        public new string DrilldownInputGestureText
        {
            get { return StringResources.DrilldownInputGestureCaption; }
        }

        /// <summary>
        /// Hide the drilldown command for folders.
        /// </summary>
        public new DrilldownCommand DrilldownCommand
        {
            // Created once and never executable, so bound menu items and hotkeys stay disabled for
            // folders.
            get { return myDrilldownCommand ?? (myDrilldownCommand = new DrilldownCommand(() => { }, arg => false)); }
        }

        /// <summary>
        /// Hides the filter command for folders.
        /// </summary>
        public new bool IsLevel
        {
            // Folders are never filter targets.
            get { return false; }
        }

        public CubeMeasureFolderViewModel(string name)
        {
            DisplayName = name;
            Measures = new ObservableCollection<CubeMeasureViewModel>();
        }

        /// <summary>
        /// Raises the change only when the value differs, so rebinding the same selection does not
        /// loop through the tree.
        /// </summary>
        public bool IsSelected
        {
            get { return myIsSelected; }
            set 
            {
                if (value != myIsSelected)
                {
                    myIsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Position in the cube's flattened AllItems order, assigned by
        /// CubeViewModel.SetFieldIndexes.
        /// </summary>
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// Mark this folder (and all its children) as a favorite.
        /// </summary>
        /// <param name="isFavorite">Flag indicating whether this folder is a favorite.</param>
        public void SetFavorite(bool isFavorite)
        {
            // Only raises the notification; child measures are left untouched, unlike the
            // IsFavorite setter, so CubeViewModel can refresh a folder without cascading.
            myIsFavorite = isFavorite;
            OnPropertyChanged("IsFavorite");
        }
    }
}
