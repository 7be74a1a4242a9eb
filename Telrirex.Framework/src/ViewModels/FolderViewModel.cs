/*
 * Wraps a Folder model as a node in a folder-picker tree. The constructor builds the whole child
 * tree once, so each node knows its parent. Selection and expansion are per-node flags that raise
 * change notifications. Expanding any node walks up through ParentFolder, so every ancestor opens
 * too.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Telrirex.Services.Shared.Models;
using GartaDex;

namespace Telrirex.Framework.ViewModels
{
    class FolderViewModel: ViewModelBase
    {
        private bool myIsSelected;
        private bool myIsExpanded;

        public Guid Id
        {
            get { return Folder.Id; }
        }

        public string FolderPath
        {
            get { return Folder.FolderPath; }
        }
        public string Name
        {
            get { return Folder.Name; }
        }
        public bool IsRootFolder
        {
            get { return Folder.IsRootFolder; }
        }

        /// <summary>
        /// Filled only in the constructor from a snapshot of Folder.ChildFolders, so later changes
        /// to the model's list do not show up here.
        /// </summary>
        public ObservableCollection<FolderViewModel> ChildFolders { get; }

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

        public bool IsExpanded
        {
            get 
            { 
                return myIsExpanded; 
            }

            set
            {
                // The walk to the parent sits outside this change check, so setting true on a node
                // that is already expanded still expands its ancestors. For example, expanding a
                // grandchild sets its parent and then the root to true.
                if (value != myIsExpanded)
                {
                    myIsExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }

                // Expand all the way up to the root.
                if (myIsExpanded && ParentFolder != null)
                    ParentFolder.IsExpanded = true;
            }
        }
        
        private Folder Folder { get; }
        private FolderViewModel ParentFolder { get; }

        public FolderViewModel(Folder folder)
            : this(folder, null)
        {
        }

        public FolderViewModel(Folder folder, FolderViewModel parentFolder)
        {
            Folder = folder;
            ParentFolder = parentFolder;

            // Each child is built with this node as its parent, recursing down to the leaves, so
            // the entire tree exists before the constructor returns.
            ChildFolders = new ObservableCollection<FolderViewModel>(
                Folder.ChildFolders.Select(f => new FolderViewModel(f, this)).ToList());
        }
    }
}
