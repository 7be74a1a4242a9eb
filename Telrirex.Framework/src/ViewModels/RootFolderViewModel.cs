/*
 * Top of the folder picker: holds the list of top nodes and the folder currently selected, and
 * builds a display path for that selection prefixed by the reports caption.
 */
using System.Collections.ObjectModel;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Framework.ViewModels
{
    class RootFolderViewModel : ViewModelBase
    {
        private string mySelectedFolderPath;
        private FolderViewModel mySelectedFolder;

        public FolderViewModel SelectedFolder
        {
            get { return mySelectedFolder; }
            set
            {
                if (mySelectedFolder != value)
                {
                    mySelectedFolder = value;
                    OnPropertyChanged("SelectedFolder");
                }
            }
        }

        public string SelectedFolderPath
        {
            get 
            {
                // Recomputed on every read from SelectedFolder. No selection, or a blank
                // FolderPath, gives the caption alone; otherwise the result is caption + "/" +
                // path, so FolderPath "Finance/Monthly" gives caption + "/Finance/Monthly".
                var path = StringResources.ReportsCaption;
                
                if (mySelectedFolder != null)
                    path = string.IsNullOrWhiteSpace(mySelectedFolder.FolderPath) ? 
                        StringResources.ReportsCaption : StringResources.ReportsCaption + @"/" + mySelectedFolder.FolderPath;

                return path;
            }
            set
            {
                if (mySelectedFolderPath != value)
                {
                    mySelectedFolderPath = value;
                    OnPropertyChanged("SelectedFolderPath");
                }
            }
        }

        public ObservableCollection<FolderViewModel> ChildFolders { get; private set; }

        public RootFolderViewModel()
            : base()
        {
            ChildFolders = new ObservableCollection<FolderViewModel>();
        }
    }
}
