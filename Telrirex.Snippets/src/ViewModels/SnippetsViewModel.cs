/*
 * Backs a snippet browser: a list of the folders and snippets in one directory under the
 * configured snippet root, a breadcrumb trail from that root down to the directory, and commands
 * to create, delete, move, cut, copy, paste and replace snippets. Entering a folder item or
 * picking a breadcrumb changes CurrentDirectory and calls LoadSnippets, which rebuilds
 * ListItemViewModels from disk and from a SnippetCollection loaded for that directory. A
 * FileSystemWatcher over the whole root tree keeps the list and the breadcrumb tree in step with
 * outside changes, and its handlers marshal onto the UI Dispatcher. Some operations switch the
 * watcher's events off around their own file work. Cut and paste share state through CutPath:
 * pasting the cut path moves or deletes the source, while any other paste copies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using System.Xml;

using TalbeTia;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Excel;
using Telrirex.Framework;
using TalbeTia.UI;
using TalbeTia.UI.Windows;

namespace Telrirex.Snippets.ViewModels
{
    /// <summary>
    /// Dispose stops and releases the watcher that the constructor starts.
    /// </summary>
    internal class SnippetsViewModel : ViewModelBase
    {
        #region Private Members

        /// <summary>
        /// Items shown for CurrentDirectory, folders and snippets together. The ListItemViewModels
        /// getter creates this collection lazily, so the CollectionChanged handler is attached
        /// before the first item is added.
        /// </summary>
        private ObservableCollection<IListItemViewModel> myListItemViewModels;
        /// <summary>
        /// Selected item. It is null when nothing is selected, and DescriptionIsReadOnly treats
        /// that case as read-only.
        /// </summary>
        private IListItemViewModel myCurrentItem;
        private bool myDescriptionKeyboardFocused;

        /// <summary>
        /// Trail of crumbs from the root (index 0, Parent null) to the directory being shown. The
        /// last entry is CurrentCrumb.
        /// </summary>
        private ObservableCollection<BreadCrumbViewModel> myBreadCrumbs;
        /// <summary>
        /// Path of the item last cut, or null or empty when no cut is pending. PasteSnippet and
        /// PasteFolder compare source paths against it to choose a move over a copy.
        /// </summary>
        private string myCutPath;

        #endregion

        #region Constructor

        /// <summary>
        /// handle is the owner window passed to every message box and item view model. dispatcher
        /// is the UI dispatcher that watcher handlers marshal onto. SnippetDirectory and
        /// CurrentDirectory both start at the configured root, so the first load shows the root.
        /// </summary>
        public SnippetsViewModel(nint handle, Dispatcher dispatcher)
        {
            SnippetDirectory = TelrirexSettings.Instance.SnippetDirectory;

            CurrentDirectory = TelrirexSettings.Instance.SnippetDirectory;

            Handle = handle;

            Dispatcher = dispatcher;

            // The list is filled before the sort is set and before the watcher starts, so no
            // watcher event can interleave with the first fill. The list's default collection view
            // then sorts with ListItemViewModelComparer, so display order does not depend on
            // insertion order.
            LoadSnippets();

            ((ListCollectionView)CollectionViewSource.GetDefaultView(ListItemViewModels)).CustomSort = new ListItemViewModelComparer();
            
            // The watcher covers the whole root tree because the breadcrumb tree tracks folders at
            // every depth, not only in CurrentDirectory. FileSystemWatcher raises its events on
            // worker threads, which is why each handler goes through Dispatcher.Invoke.
            FileSystemWatcher = new FileSystemWatcher(TelrirexSettings.Instance.SnippetDirectory);
            FileSystemWatcher.IncludeSubdirectories = true;
            FileSystemWatcher.Renamed += FileSystemWatcher_Renamed;
            FileSystemWatcher.Deleted += FileSystemWatcher_Deleted;
            FileSystemWatcher.Created += FileSystemWatcher_Created;
            // Events start only after all three handlers are attached.
            FileSystemWatcher.EnableRaisingEvents = true;

        }

        #endregion

        #region Events

        /// <summary>
        /// Raised after a snippet item finishes a rename, once the sorted view has been refreshed.
        /// </summary>
        public event EventHandler<EventArgs> SnippetRenamed;
        /// <summary>
        /// Raised after a folder item renames, with the folder's rename args passed through.
        /// </summary>
        public event EventHandler<EventArgs> FolderRenamed;

        #endregion

        #region Public Properties

        /// <summary>
        /// Lazy creation lets ListItemViewModels_CollectionChanged see every Add, so each snippet
        /// item gets its rename handlers.
        /// </summary>
        public ObservableCollection<IListItemViewModel> ListItemViewModels
        {
            get
            {
                if (myListItemViewModels == null)
                {
                    myListItemViewModels = new ObservableCollection<IListItemViewModel>();
                    
                    myListItemViewModels.CollectionChanged += ListItemViewModels_CollectionChanged;
                }
                return myListItemViewModels;
            }
        }


        /// <summary>
        /// True for a null selection and for any folder. Otherwise it is true only while the item's
        /// editing control is not visible.
        /// </summary>
        public bool DescriptionIsReadOnly
        {
            get
            {
                return (CurrentItem is FolderViewModel) || (CurrentItem == null) || (CurrentItem.EditingControlVisibility != System.Windows.Visibility.Visible);
            }
        }

        /// <summary>
        /// 1 only for a snippet whose editing control is visible, and 0 otherwise. For snippet
        /// items this matches the case where DescriptionIsReadOnly is false.
        /// </summary>
        public int DescriptionBorderThickness
        {
            get
            {
                return ((CurrentItem is SnippetViewModel) && (CurrentItem.EditingControlVisibility == System.Windows.Visibility.Visible)) ? 1 : 0;
            }
        }

        /// <summary>
        /// Raises a notification only when the value actually changes.
        /// </summary>
        public bool DescriptionKeyboardFocused
        {
            get
            {
                return myDescriptionKeyboardFocused;
            }
            set
            {
                if (myDescriptionKeyboardFocused != value)
                {
                    myDescriptionKeyboardFocused = value;
                    OnPropertyChanged("DescriptionKeyboardFocused");
                }
            }
        }

        /// <summary>
        /// Gets or sets the current item.
        /// </summary>
        /// <value>The current item.</value>
        public IListItemViewModel CurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                if (myCurrentItem != value)
                {
                    myCurrentItem = value;

                    // Both description properties are derived from CurrentItem, so they are
                    // re-raised on every change of selection.
                    OnPropertyChanged("DescriptionIsReadOnly");
                    OnPropertyChanged("DescriptionBorderThickness");
                    OnPropertyChanged("CurrentItem");
                }
            }
        }

        /// <summary>
        /// Created on first access with a single root crumb named after the last segment of
        /// SnippetDirectory. The root has no parent, and GetPath relies on that to stop walking.
        /// </summary>
        public ObservableCollection<BreadCrumbViewModel> BreadCrumbs
        {
            get
            {
                if (myBreadCrumbs == null)
                {
                    BreadCrumbViewModel root = new BreadCrumbViewModel(Path.GetFileName(SnippetDirectory), null);
                    root.ChildrenRequested += BreadCrumbViewModel_ChildrenRequested;
                    root.Selected += BreadCrumbViewModel_Selected;
                    myBreadCrumbs = new ObservableCollection<BreadCrumbViewModel>() { root };
                }
                return myBreadCrumbs;
            }
            set
            {
                myBreadCrumbs = value;
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Snippets of CurrentDirectory only. LoadSnippets replaces this collection each time it
        /// runs.
        /// </summary>
        private SnippetCollection Snippets { get; set; }

        /// <summary>
        /// Root of the snippet tree. It is not changed after construction.
        /// </summary>
        private string SnippetDirectory { get; set; }

        /// <summary>
        /// Directory whose contents are listed. Watcher handlers compare paths against it to decide
        /// whether an event touches the visible list.
        /// </summary>
        private string CurrentDirectory { get; set; }

        /// <summary>
        /// Last crumb in the trail. This throws if BreadCrumbs is ever empty, so the root entry
        /// must stay.
        /// </summary>
        private BreadCrumbViewModel CurrentCrumb { get { return BreadCrumbs[BreadCrumbs.Count - 1]; } }

        private FileSystemWatcher FileSystemWatcher { get; set; }

        /// <summary>
        /// Guards Dispose(bool) so the watcher is released at most once.
        /// </summary>
        private bool Disposed { get; set; }

        private string CutPath
        {
            get
            {
                return myCutPath;
            }
            // Setting a non-empty path dims the current item, so CurrentItem must be non-null at
            // that moment. Clearing the path undims every item in the list.
            set
            {
                myCutPath = value;
                if (string.IsNullOrEmpty(value))
                {
                    ListItemViewModels.ForEach(item => item.ImageTransparent = false);
                }
                else
                {
                    CurrentItem.ImageTransparent = true;
                }
            }
        }

        /// <summary>
        /// Owner window handle passed to dialogs and to item view models.
        /// </summary>
        private nint Handle { get; set; }

        /// <summary>
        /// UI dispatcher that the watcher handlers marshal onto.
        /// </summary>
        private Dispatcher Dispatcher { get; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Builds a snippet from the Excel selection and puts it straight into edit mode. A null
        /// from Snippet.Create means the selection cannot form a snippet, and only a warning is
        /// shown.
        /// </summary>
        public void NewSnippet()
        {
            // Every existing item leaves edit mode first, so the new item is the only one editing.
            foreach (IListItemViewModel listItem in ListItemViewModels)
            {
                listItem.EditingControlVisibility = Visibility.Collapsed;
            }

            // SetUniqueName replaces the placeholder name below.
            Snippet snippet = Snippet.Create(ExcelContext.Instance.Application.Selection, ExcelContext.Instance.Report.Names, "Snippy");
            if (snippet != null)
            {
                // Naming runs before Snippets.Add. Otherwise the search for a free name would
                // match the snippet against itself and never find its own name free.
                SetUniqueName(snippet);
                SnippetViewModel listItem = new SnippetViewModel(Snippets, snippet, true, Handle);
                listItem.IsSelected = true;
                Snippets.Add(snippet);
                ListItemViewModels.Add(listItem);

                // Explicit notification in addition to the collection's own change event.
                OnPropertyChanged("ListItemViewModels");

                listItem.EditingControlVisibility = Visibility.Visible;

                // The snippet is kept either way; this message is only informational.
                if (snippet.UnsupportedFormattingInSnippet)
                {
                    TelrirexMessageBoxNoHeader.Show(StringResources.UnsupportedCellFormattingInSnippetMessage, Handle, TelrirexDialogIcon.Information, null, null, null, TelrirexDialogButtons.Ok);
                }
            }
            else
            {
                TelrirexMessageBoxNoHeader.Show(StringResources.InvalidSnippetSelectionMessage, Handle, TelrirexDialogIcon.Warning, null, null, null, TelrirexDialogButtons.Ok);
            }
        }

        /// <summary>
        /// Adds a folder item with the next free default name in the current crumb's directory,
        /// adds a matching child crumb, then opens the item's name editor.
        /// </summary>
        public void NewFolder()
        {
            foreach (IListItemViewModel listItem in ListItemViewModels)
            {
                listItem.EditingControlVisibility = Visibility.Collapsed;
            }

            // GetPath(CurrentCrumb) resolves the directory that the crumb trail points at.
            string path = GetPath(CurrentCrumb);
            path = GetUniqueNewFolderPath(path);

            FolderViewModel folder = new FolderViewModel(path, true, Handle);
            folder.Renamed += Folder_Renamed;
            folder.Selected += Folder_Selected;
            folder.IsSelected = true;

            // The crumb is added under CurrentCrumb right away. If a watcher Created event later
            // reports a folder of the same name, AddNewBreadCrumb and AddNewFolderListItem find
            // these entries by name and add nothing.
            BreadCrumbViewModel crumb = new BreadCrumbViewModel(folder.Name, CurrentCrumb);
            crumb.ChildrenRequested += BreadCrumbViewModel_ChildrenRequested;
            crumb.Selected += BreadCrumbViewModel_Selected;
            CurrentCrumb.Children.Add(crumb);
            ListItemViewModels.Add(folder);
            OnPropertyChanged("ListItemViewModels");
            OnPropertyChanged("BreadCrumbs");

            folder.EditingControlVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Dispatches on the type of the selected item. With no selection, or another item type,
        /// nothing happens. Each branch asks for confirmation first.
        /// </summary>
        public void Delete()
        {
            if (CurrentItem is SnippetViewModel snippet)
            {
                Delete(snippet);
            }
            if (CurrentItem is FolderViewModel folder)
            {
                Delete(folder);
            }
        }

        /// <summary>
        /// Lets callers re-raise the two description properties after an item's edit mode changes
        /// outside the CurrentItem setter.
        /// </summary>
        public void UpdateDescriptionTextBox()
        {
            OnPropertyChanged("DescriptionIsReadOnly");
            OnPropertyChanged("DescriptionBorderThickness");
        }

        /// <summary>
        /// Moves an item into a folder item's directory. IO, security and access failures are
        /// rethrown as BelroTiaException, with the move-error message formatted around a newline
        /// and the original message. Other exceptions pass through unchanged.
        /// </summary>
        public void Move(IListItemViewModel listItem, FolderViewModel destinationFolder)
        {
            try
            {
                if (listItem is SnippetViewModel snippet)
                {
                    MoveSnippet(snippet, destinationFolder.FolderPath);
                }
                if (listItem is FolderViewModel folder)
                {
                    MoveFolder(folder, destinationFolder.FolderPath);
                }
            }
            catch (IOException e)
            {
                throw new BelroTiaException(string.Format(StringResources.MoveSnippetErrorMessage, Environment.NewLine, e.Message), e);
            }
            catch (SecurityException e)
            {
                throw new BelroTiaException(string.Format(StringResources.MoveSnippetErrorMessage, Environment.NewLine, e.Message), e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new BelroTiaException(string.Format(StringResources.MoveSnippetErrorMessage, Environment.NewLine, e.Message), e);
            }
        }

        /// <summary>
        /// Moves an item to a crumb's directory, skipping the move when the item is already there.
        /// A snippet is compared with the loaded collection's path, a folder with its parent
        /// directory. Example: folder C:\R\A\X dropped on the crumb for C:\R\A gives
        /// GetDirectoryName C:\R\A, which is equal, so nothing moves.
        /// </summary>
        public void Move(IListItemViewModel listItem, BreadCrumbViewModel breadCrumb)
        {
            try
            {
                string destinationFolder = GetPath(breadCrumb);

                if ((listItem is SnippetViewModel snippet) && (destinationFolder != Snippets.Path))
                {
                    MoveSnippet(snippet, destinationFolder);
                }

                if ((listItem is FolderViewModel folder) && (destinationFolder != Path.GetDirectoryName(folder.FolderPath)))
                {
                    MoveFolder(folder, destinationFolder);
                }
            }
            catch (IOException e)
            {
                throw new BelroTiaException(string.Format(StringResources.MoveSnippetErrorMessage, Environment.NewLine, e.Message), e);
            }
            catch (SecurityException e)
            {
                throw new BelroTiaException(string.Format(StringResources.MoveSnippetErrorMessage, Environment.NewLine, e.Message), e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new BelroTiaException(string.Format(StringResources.MoveSnippetErrorMessage, Environment.NewLine, e.Message), e);
            }
        }

        /// <summary>
        /// Puts the selected path on the clipboard as a file drop list and records it in CutPath,
        /// which dims the item. The file stays in place until that same path is pasted.
        /// </summary>
        public void Cut()
        {
            if (CurrentItem != null)
            {
                StringCollection fileList = new StringCollection();
                fileList.Add(CurrentItem.Path);
                Clipboard.SetFileDropList(fileList);
                CutPath = CurrentItem.Path;
            }
        }

        /// <summary>
        /// Cancels any pending cut first, so the earlier cut item is undimmed and pasting it later
        /// copies it rather than moving it.
        /// </summary>
        public void Copy()
        {
            ClearCut();

            if (CurrentItem != null)
            {
                StringCollection fileList = new StringCollection();
                fileList.Add(CurrentItem.Path);
                Clipboard.SetFileDropList(fileList);
            }
        }

        /// <summary>
        /// Pastes every clipboard path into the selected folder, or into the loaded collection's
        /// directory when the selection is not a folder. The drop list is read into a local before
        /// the loop, so ClearCut inside PasteItem, which clears the clipboard, does not affect the
        /// iteration.
        /// </summary>
        public void Paste()
        {
            if (Clipboard.ContainsFileDropList())
            {
                string destinationFolder = GetPasteFolder();
                var fileDropList = Clipboard.GetFileDropList();
                foreach (string sourcePath in fileDropList)
                {
                    PasteItem(destinationFolder, sourcePath);
                }
            }
        }

        /// <summary>
        /// Does nothing when no cut is pending, so a plain copy on the clipboard survives.
        /// </summary>
        public void ClearCut()
        {
            if (!string.IsNullOrEmpty(CutPath))
            {
                CutPath = string.Empty;
                Clipboard.Clear();
            }
        }

        /// <summary>
        /// Rebuilds the selected snippet from the current Excel selection, keeping the same name
        /// and description, after a Yes to a prompt naming the snippet and the absolute selection
        /// address. With no selection, or a selected item that is not a snippet, the call ends
        /// silently.
        /// </summary>
        public void ReplaceSnippet()
        {
            TelrirexRange selection = ExcelContext.Instance.Application.Selection;
            if (selection == null)
            {
                return;
            }

            if (!(CurrentItem is SnippetViewModel snippetViewModel))
            {
                return;
            }

            string message = string.Format(StringResources.ReplaceSnippetMessage, snippetViewModel.Snippet.Name, selection.GetAddress(AddressMode.Absolute, false));


            if (TelrirexMessageBoxNoHeader.Show(message, Handle, TelrirexDialogIcon.Question, null, null, null, TelrirexDialogButtons.YesNo) == TelrirexDialogResult.Yes)
            {
                // The watcher is off while the old snippet is removed and the new one added, so
                // these changes raise no watcher handler.
                FileSystemWatcher.EnableRaisingEvents = false;
                // The old snippet leaves the collection before the replacement, which has the same
                // name, is added.
                Snippets.Remove(snippetViewModel.Snippet);

                Snippet snippet = Snippet.Create(selection, ExcelContext.Instance.Report.Names, snippetViewModel.Snippet.Name);
                if (snippet != null)
                {
                    // The description is carried over; everything else comes from the new
                    // selection.
                    snippet.Description = snippetViewModel.Snippet.Description;
                    Snippets.Add(snippet);
                    // The existing list item is reused instead of adding a new one.
                    snippetViewModel.Snippet = snippet;

                    if (snippet.UnsupportedFormattingInSnippet)
                    {
                        TelrirexMessageBoxNoHeader.Show(StringResources.UnsupportedCellFormattingInSnippetMessage, Handle, TelrirexDialogIcon.Information, null, null, null, TelrirexDialogButtons.Ok);
                    }
                }
                else
                {
                    // When the selection cannot form a snippet, the old snippet is put back so
                    // nothing is lost.
                    Snippets.Add(snippetViewModel.Snippet);
                    TelrirexMessageBoxNoHeader.Show(StringResources.InvalidSnippetSelectionMessage, Handle, TelrirexDialogIcon.Warning, null, null, null, TelrirexDialogButtons.Ok);
                }

                FileSystemWatcher.EnableRaisingEvents = true;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds the list for CurrentDirectory. Load errors go to LoadSnippetsExceptionCallback.
        /// Each subdirectory becomes a folder item wired for selection and rename, followed by each
        /// loaded snippet. Snippet rename handlers are attached by
        /// ListItemViewModels_CollectionChanged, not here.
        /// </summary>
        private void LoadSnippets()
        {
            Snippets = SnippetCollection.LoadXml(CurrentDirectory, LoadSnippetsExceptionCallback);

            ListItemViewModels.Clear();

            // Only direct subdirectories are listed.
            string[] directories = Directory.GetDirectories(CurrentDirectory);
            foreach (string directory in directories)
            {
                FolderViewModel folderViewModel = new FolderViewModel(directory, false, Handle);
                folderViewModel.Selected += Folder_Selected;
                folderViewModel.Renamed += Folder_Renamed;
                ListItemViewModels.Add(folderViewModel);
            }

            foreach (Snippet snippet in Snippets)
            {
                SnippetViewModel vm = new SnippetViewModel(Snippets, snippet, false, Handle);
                ListItemViewModels.Add(vm);
            }

            OnPropertyChanged("ListItemViewModels");
        }

        /// <summary>
        /// After a Yes, the item leaves the list and its snippet leaves the collection. After a No,
        /// both stay untouched.
        /// </summary>
        private void Delete(SnippetViewModel snippetViewModel)
        {
            if (TelrirexMessageBoxNoHeader.Show(string.Format(StringResources.DeleteSnippetMessage, snippetViewModel.Name), Handle, TelrirexDialogIcon.Question, null, null, null, TelrirexDialogButtons.YesNo) == TelrirexDialogResult.Yes)
            {
                ListItemViewModels.Remove(snippetViewModel);
                Snippets.Remove(snippetViewModel.Snippet);
            }
        }

        /// <summary>
        /// After a Yes, the directory and all its contents are deleted before the item and its
        /// crumb are removed. If the delete throws, the list and the crumbs stay as they were.
        /// </summary>
        private void Delete(FolderViewModel folderViewModel)
        {
            if (TelrirexMessageBoxNoHeader.Show(string.Format(StringResources.DeleteFolderMessage, folderViewModel.Name), Handle, TelrirexDialogIcon.Question, null, null, null, TelrirexDialogButtons.YesNo) == TelrirexDialogResult.Yes)
            {
                Directory.Delete(folderViewModel.FolderPath, true);
                ListItemViewModels.Remove(folderViewModel);
                RemoveFolderFromBreadCrumbs(folderViewModel);
            }
        }

        /// <summary>
        /// Removes only the first child crumb of CurrentCrumb whose name matches. Deeper crumbs are
        /// not searched.
        /// </summary>
        private void RemoveFolderFromBreadCrumbs(FolderViewModel folderViewModel)
        {
            for (int i = 0; i < CurrentCrumb.Children.Count; i++)
            {
                if (CurrentCrumb.Children[i].Name.IsEquivalentTo(folderViewModel.Name))
                {
                    CurrentCrumb.Children.RemoveAt(i);
                    break;
                }
            }

            OnPropertyChanged("BreadCrumbs");
        }

        /// <summary>
        /// Tries numbers 1 through 999 in the localized new-snippet name and keeps the first one no
        /// snippet in the collection already uses, comparing through SnippetNameComparer. With 1
        /// and 2 taken, i=3 is kept. If all 999 are taken, the name for 999 stays set.
        /// </summary>
        private void SetUniqueName(Snippet snippet)
        {
            for (int i = 1; i < 1000; i++)
            {
                snippet.Name = string.Format(StringResources.NewSnippetName, i);
                if (!Snippets.Contains(snippet, new SnippetNameComparer()))
                    break;
            }
        }

        /// <summary>
        /// The localized new-folder name is combined with path and then formatted with i. The first
        /// result not among the existing subdirectory paths is returned, using an exact string
        /// match against the GetDirectories output. If all 999 exist, the 999th path is returned.
        /// </summary>
        private string GetUniqueNewFolderPath(string path)
        {
            List<string> folders = new List<string>(Directory.GetDirectories(path));
            string newFolderPathFormat = Path.Combine(path, StringResources.NewFolderName);
            string newFolderPath = string.Empty;
            for (int i = 1; i < 1000; i++)
            {
                newFolderPath = string.Format(newFolderPathFormat, i);
                if (!folders.Contains(newFolderPath))
                {
                    break;
                }
            }

            return newFolderPath;
        }

        /// <summary>
        /// Shows a snippet load error through ErrorHandler. It serves as the LoadXml callback and
        /// also handles AddNewSnippet's parse errors.
        /// </summary>
        private void LoadSnippetsExceptionCallback(BelroTiaException ex)
        {
            ErrorHandler.ShowError(ex);
        }

        /// <summary>
        /// Collects the crumb and its ancestors up to, but not including, the parentless root, then
        /// appends their names to SnippetDirectory from top to bottom. For root &gt; A &gt; B the
        /// list is [A, B] and the result is SnippetDirectory\A\B. The root itself maps to
        /// SnippetDirectory whatever its display name.
        /// </summary>
        private string GetPath(BreadCrumbViewModel viewModel)
        {
            string path = SnippetDirectory;
            List<BreadCrumbViewModel> models = new List<BreadCrumbViewModel>();
            while (viewModel.Parent != null)
            {
                // Inserting at 0 turns the upward walk into top-down order.
                models.Insert(0, viewModel);
                viewModel = viewModel.Parent;
            }
            models.ForEach(model => path = Path.Combine(path, model.Name));
            return path;
        }

        /// <summary>
        /// Searches only the children of CurrentCrumb and returns null when no name matches.
        /// </summary>
        private BreadCrumbViewModel GetBreadCrumb(FolderViewModel folderViewModel)
        {
            return CurrentCrumb.Children.FirstOrDefault(viewModel => viewModel.Name.IsEquivalentTo(folderViewModel.Name));
        }

        /// <summary>
        /// path is relative to the watched root, and only its last segment without extension is
        /// compared, so a deleted x.snippet matches a snippet named x. The first matching snippet
        /// or folder is removed and the loop stops, which also keeps the index valid after
        /// RemoveAt.
        /// </summary>
        private void RemoveListItem(string path)
        {
            for (int i = 0; i < ListItemViewModels.Count; i++)
            {
                IListItemViewModel viewModel = ListItemViewModels[i];
                if (viewModel.Name.IsEquivalentTo(Path.GetFileNameWithoutExtension(path)))
                {
                    if (TryRemoveDeletedSnippet(viewModel) || TryRemoveDeletedFolder(viewModel, i))
                        break;
                }
            }
        }

        /// <summary>
        /// Removes by index because the caller already knows the position.
        /// </summary>
        private bool TryRemoveDeletedFolder(IListItemViewModel viewModel, int index)
        {
            if (viewModel is FolderViewModel)
            {
                ListItemViewModels.RemoveAt(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A snippet is dropped from the collection as well as from the list.
        /// </summary>
        private bool TryRemoveDeletedSnippet(IListItemViewModel viewModel)
        {
            if (viewModel is SnippetViewModel snippetViewModel)
            {
                Snippets.Remove(snippetViewModel.Snippet);
                ListItemViewModels.Remove(viewModel);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the relative path from the root crumb one segment at a time. The lambda captures
        /// parentViewModel and moves it to each matched child. Only when every segment matches is
        /// the last crumb removed from its parent; All stops at the first miss, such as a crumb
        /// never loaded, leaving the tree unchanged.
        /// </summary>
        private void RemoveDeletedBreadCrumb(string path)
        {
            IEnumerable<string> names = GetFolderNames(path);

            BreadCrumbViewModel parentViewModel = BreadCrumbs[0];
            if (names.All(name => TryGetChildCrumb(parentViewModel, name, out parentViewModel)))
            {
                parentViewModel.Parent.Children.Remove(parentViewModel);
            }
        }

        /// <summary>
        /// Finds the first child whose name matches. child is null when the result is false.
        /// </summary>
        private bool TryGetChildCrumb(BreadCrumbViewModel parent, string name, out BreadCrumbViewModel child)
        {
            child = null;
            foreach (BreadCrumbViewModel viewModel in parent.Children)
            {
                if (viewModel.Name.IsEquivalentTo(name))
                {
                    child = viewModel;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Splits a relative path into folder names, outermost first. For A\B\C, C is added, then B
        /// and A are inserted at the front, giving [A, B, C]. The loop ends when
        /// Path.GetDirectoryName of the last segment yields an empty string.
        /// </summary>
        private IEnumerable<string> GetFolderNames(string path)
        {
            List<string> names = new List<string>();
            while (!string.IsNullOrEmpty(path))
            {
                string name = Path.GetFileName(path);
                if (names.Count == 0)
                {
                    names.Add(name);
                }
                else
                {
                    names.Insert(0, name);
                }
                path = Path.GetDirectoryName(path);
            }
            return names;
        }

        /// <summary>
        /// Walks the segments from the root crumb, reusing existing crumbs by name and creating and
        /// wiring any that are missing. A folder created several levels down therefore gets its
        /// whole chain of crumbs.
        /// </summary>
        private void AddNewBreadCrumb(string path)
        {
            IEnumerable<string> names = GetFolderNames(path);
            
            BreadCrumbViewModel parentViewModel = BreadCrumbs[0];
            foreach (string name in names)
            {
                BreadCrumbViewModel childViewModel;
                if (!TryGetChildCrumb(parentViewModel, name, out childViewModel))
                {
                    childViewModel = new BreadCrumbViewModel(name, parentViewModel);
                    childViewModel.ChildrenRequested += BreadCrumbViewModel_ChildrenRequested;
                    childViewModel.Selected += BreadCrumbViewModel_Selected;
                    parentViewModel.Children.Add(childViewModel);
                }
                parentViewModel = childViewModel;
            }
        }

        /// <summary>
        /// Adds a folder item unless a folder with the same name is already listed, so repeated
        /// Created reports add at most one item.
        /// </summary>
        private void AddNewFolderListItem(string path)
        {
            bool found = false;
            foreach (IListItemViewModel viewModel in ListItemViewModels)
            {
                if (viewModel is FolderViewModel folder && folder.Name.IsEquivalentTo(Path.GetFileName(path)))
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                FolderViewModel folderViewModel = new FolderViewModel(path, false, Handle);
                folderViewModel.Renamed += Folder_Renamed;
                folderViewModel.Selected += Folder_Selected;
                ListItemViewModels.Add(folderViewModel);
            }
        }

        /// <summary>
        /// Same walk as RemoveDeletedBreadCrumb, but using the old relative path. When every
        /// segment matches, the last crumb takes the last segment of the new path as its name.
        /// </summary>
        private void RenameBreadCrumb(string oldName, string newName)
        {
            IEnumerable<string> names = GetFolderNames(oldName);

            BreadCrumbViewModel parentViewModel = BreadCrumbs[0];
            if (names.All(name => TryGetChildCrumb(parentViewModel, name, out parentViewModel)))
            {
                parentViewModel.Name = Path.GetFileName(newName);
            }
        }

        /// <summary>
        /// Renames the first matching item and then returns. Folders compare whole last segments,
        /// while snippets compare names without the extension. Each is updated through SetName with
        /// false.
        /// </summary>
        private void RenameListItem(string oldName, string newName)
        {
            foreach (IListItemViewModel viewModel in ListItemViewModels)
            {
                if ((viewModel is FolderViewModel folder) && (folder.Name.IsEquivalentTo(Path.GetFileName(oldName))))
                {
                    folder.SetName(Path.GetFileName(newName), false);
                    return;
                }
                if ((viewModel is SnippetViewModel snippet) && (snippet.Name.IsEquivalentTo(Path.GetFileNameWithoutExtension(oldName))))
                {
                    snippet.SetName(Path.GetFileNameWithoutExtension(newName), false);
                    return;
                }
            }
        }

        /// <summary>
        /// Does nothing if the source folder no longer exists. When a folder of the same name is
        /// already in the destination, the move needs a Yes, and the merge then overwrites files of
        /// the same name. On success the item and its crumb leave the current view.
        /// </summary>
        private void MoveFolder(FolderViewModel sourceFolder, string destinationFolder)
        {
            string sourcePath = sourceFolder.FolderPath;
            if (Directory.Exists(sourcePath))
            {
                string newPath = Path.Combine(destinationFolder, sourceFolder.Name);

                bool allowMove = true;

                if (Directory.Exists(newPath))
                {
                    allowMove = TelrirexMessageBoxNoHeader.Show(string.Format(StringResources.OverwriteSnippetFolderMessage, sourceFolder.Name), Handle, TelrirexDialogIcon.Question, null, null, null, TelrirexDialogButtons.YesNo) == TelrirexDialogResult.Yes;
                }

                if (allowMove)
                {
                    MoveFolder(sourcePath, newPath);
                    ListItemViewModels.Remove(sourceFolder);
                    RemoveFolderFromBreadCrumbs(sourceFolder);
                }
            }
        }

        /// <summary>
        /// If the target is absent, a single Directory.Move does the job. Otherwise the contents
        /// are merged: each file replaces any file of the same name, subdirectories recurse the
        /// same way, and the emptied source is deleted last. Directory.Delete without recursion
        /// throws if anything is left behind.
        /// </summary>
        private void MoveFolder(string sourceFolder, string destinationFolder)
        {
            if (!Directory.Exists(destinationFolder))
            {
                Directory.Move(sourceFolder, destinationFolder);
            }
            else
            {
                var files = Directory.GetFiles(sourceFolder);
                foreach (var sourcePath in files)
                {
                    string destinationPath = Path.Combine(destinationFolder, Path.GetFileName(sourcePath));
                    if (File.Exists(destinationPath))
                    {
                        File.Delete(destinationPath);
                    }
                    File.Move(sourcePath, destinationPath);
                }

                var folders = Directory.GetDirectories(sourceFolder);
                foreach (var sourcePath in folders)
                {
                    string destinationPath = Path.Combine(destinationFolder, Path.GetFileName(sourcePath));
                    MoveFolder(sourcePath, destinationPath);
                }

                Directory.Delete(sourceFolder);
            }
        }

        /// <summary>
        /// The file is located as Snippets.Path plus the item name plus .snippet, so the item must
        /// belong to the loaded collection. An existing target needs a Yes and is deleted first,
        /// because File.Move does not overwrite. The item then leaves the list and the collection.
        /// </summary>
        private void MoveSnippet(SnippetViewModel snippet, string destinationFolder)
        {
            string sourcePath = Path.Combine(Snippets.Path, snippet.Name);
            sourcePath += ".snippet";

            if (File.Exists(sourcePath))
            {
                string newPath = Path.Combine(destinationFolder, Path.GetFileName(sourcePath));

                bool allowMove = true;

                if (File.Exists(newPath))
                {
                    allowMove = TelrirexMessageBoxNoHeader.Show(string.Format(StringResources.OverwriteSnippetMessage, snippet.Name), Handle, TelrirexDialogIcon.Question, null, null, null, TelrirexDialogButtons.YesNo) == TelrirexDialogResult.Yes;
                }

                if (allowMove)
                {
                    if (File.Exists(newPath))
                    {
                        File.Delete(newPath);
                    }
                    File.Move(sourcePath, newPath);
                    ListItemViewModels.Remove(snippet);
                    Snippets.Remove(snippet.Snippet);
                }
            }
        }

        /// <summary>
        /// A paste into the folder the source already sits in does nothing. A .snippet file goes to
        /// PasteSnippet, a directory to PasteFolder, and other files are ignored. Errors are
        /// wrapped as in Move, and ClearCut runs only when no exception escapes.
        /// </summary>
        private void PasteItem(string destinationFolder, string sourcePath)
        {
            try
            {
                // Check if user is trying to paste into the same folder, if so, do nothing.
                if (destinationFolder != Path.GetDirectoryName(sourcePath))
                {
                    string destinationPath = Path.Combine(destinationFolder, Path.GetFileName(sourcePath));
                    if (File.Exists(sourcePath) && (Path.GetExtension(sourcePath) == ".snippet"))
                    {
                        PasteSnippet(sourcePath, destinationPath);
                    }
                    else if (Directory.Exists(sourcePath))
                    {
                        PasteFolder(sourcePath, destinationPath);
                    }
                }
            }
            catch (IOException e)
            {
                throw new BelroTiaException(string.Format(StringResources.PasteSnippetErrorMessage, Environment.NewLine, e.Message), e);
            }
            catch (SecurityException e)
            {
                throw new BelroTiaException(string.Format(StringResources.PasteSnippetErrorMessage, Environment.NewLine, e.Message), e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new BelroTiaException(string.Format(StringResources.PasteSnippetErrorMessage, Environment.NewLine, e.Message), e);
            }

            ClearCut();
        }

        /// <summary>
        /// Copies with overwrite, after a Yes when the target already exists. The pasted snippet
        /// joins the list only if it lands in the loaded collection's directory. A cut source is
        /// deleted after the copy, which turns the copy into a move.
        /// </summary>
        private void PasteSnippet(string sourcePath, string destinationPath)
        {
            bool paste = true;

            if (File.Exists(destinationPath))
            {
                paste = TelrirexMessageBoxNoHeader.Show(string.Format(StringResources.OverwriteSnippetMessage, Path.GetFileNameWithoutExtension(sourcePath)), Handle, TelrirexDialogIcon.Question, null, null, null, TelrirexDialogButtons.YesNo) == TelrirexDialogResult.Yes;
            }

            if (paste)
            {
                File.Copy(sourcePath, destinationPath, true);
                if (Path.GetDirectoryName(destinationPath) == Snippets.Path)
                {
                    AddNewSnippet(destinationPath);
                }
                if (CutPath == sourcePath)
                {
                    File.Delete(sourcePath);
                }
            }
        }

        /// <summary>
        /// Parses the file, using its name without extension as the snippet name. A
        /// BelroTiaException is shown and leaves snippet null, so nothing is added; the reader is
        /// closed in every case. Any snippet of the same name is removed first, so an overwritten
        /// file does not appear twice.
        /// </summary>
        private void AddNewSnippet(string path)
        {
            Snippet snippet = null;
            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(path);
                snippet = Snippet.LoadXml(reader, Path.GetFileNameWithoutExtension(path));
            }
            catch (BelroTiaException e)
            {
                LoadSnippetsExceptionCallback(e);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            if (snippet != null)
            {
                RemoveExistingSnippet(snippet.Name);
                Snippets.Add(snippet);
                SnippetViewModel viewModel = new SnippetViewModel(Snippets, snippet, false, Handle);
                ListItemViewModels.Add(viewModel);
            }
        }

        /// <summary>
        /// Removes a snippet and its list item matched by name through IsEquivalentTo. Either may
        /// be absent.
        /// </summary>
        private void RemoveExistingSnippet(string name)
        {
            // With the watcher off, no file change made during the removal raises a watcher
            // handler.
            FileSystemWatcher.EnableRaisingEvents = false;

            Snippet snippet = Snippets.FirstOrDefault(s => s.Name.IsEquivalentTo(name));
            if (snippet != null)
            {
                Snippets.Remove(snippet);
            }

            if (ListItemViewModels.FirstOrDefault(listItem => ((listItem is SnippetViewModel) && (listItem.Name.IsEquivalentTo(name)))) is SnippetViewModel snippetViewModel)
            {
                ListItemViewModels.Remove(snippetViewModel);
            }

            FileSystemWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Silently refuses to paste a folder into itself or into one of its descendants. An
        /// existing target needs a Yes. A cut source is moved with the merging MoveFolder; anything
        /// else is copied.
        /// </summary>
        private void PasteFolder(string sourcePath, string destinationPath)
        {
            if (!IsParentDirectory(sourcePath, destinationPath))
            {
                bool paste = true;

                if (Directory.Exists(destinationPath))
                {
                    paste = TelrirexMessageBoxNoHeader.Show(string.Format(StringResources.OverwriteSnippetFolderMessage, Path.GetFileNameWithoutExtension(sourcePath)), Handle, TelrirexDialogIcon.Question, null, null, null, TelrirexDialogButtons.YesNo) == TelrirexDialogResult.Yes;
                }

                if (paste)
                {
                    if (CutPath == sourcePath)
                    {
                        MoveFolder(sourcePath, destinationPath);
                    }
                    else
                    {
                        CopyFolder(sourcePath, destinationPath);
                    }
                }
            }
        }

        /// <summary>
        /// True when path1 equals path2 or any ancestor of path2, climbing with
        /// Path.GetDirectoryName until the root. For source C:\S\A and target C:\S\A\B\A the checks
        /// go C:\S\A\B\A, then C:\S\A\B, then C:\S\A, which equals the source, so the result is
        /// true.
        /// </summary>
        private bool IsParentDirectory(string path1, string path2)
        {
            if (path2.IsEquivalentTo(path1))
                return true;

            if (Path.GetPathRoot(path2).IsEquivalentTo(path2))
                return false;

            string directory = Path.GetDirectoryName(path2);
            return IsParentDirectory(path1, directory);
        }

        /// <summary>
        /// Recursive copy that creates the target when needed, overwrites files of the same name,
        /// and keeps files already in the target that the source lacks.
        /// </summary>
        private void CopyFolder(string sourceFolder, string destinationFolder)
        {
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            var files = Directory.GetFiles(sourceFolder);
            foreach (var sourcePath in files)
            {
                string destinationPath = Path.Combine(destinationFolder, Path.GetFileName(sourcePath));
                File.Copy(sourcePath, destinationPath, true);
            }

            var folders = Directory.GetDirectories(sourceFolder);
            foreach (var sourcePath in folders)
            {
                string destinationPath = Path.Combine(destinationFolder, Path.GetFileName(sourcePath));
                CopyFolder(sourcePath, destinationPath);
            }

        }

        /// <summary>
        /// A selected folder receives the paste; otherwise the loaded collection's directory does.
        /// </summary>
        private string GetPasteFolder()
        {
            if (CurrentItem is FolderViewModel folder)
            {
                return folder.FolderPath;
            }
            else
            {
                return Snippets.Path;
            }
        }


        #endregion

        #region Dispose

        /// <summary>
        /// Releases application resources.
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization skips the finalizer, which would only set the flag.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases application resources.
        /// </summary>
        /// <param name="disposing">True if Dispose is being called explicitly, otherwise false.</param>
        protected void Dispose(bool disposing)
        {
            // Repeat calls do nothing once Disposed is set.
            if (!Disposed)
            {
                // The watcher is touched only on an explicit Dispose, never from the finalizer.
                if (disposing)
                {
                    FileSystemWatcher.EnableRaisingEvents = false;
                    FileSystemWatcher.Dispose();
                }
                Disposed = true;
            }
        }

        ~SnippetsViewModel()
        {
            // Passes false so the watcher is left alone on the finalizer path.
            Dispose(false);
        }

        #endregion

        #region Event Handlers

        protected virtual void OnSnippetRenamed(EventArgs e)
        {
            SnippetRenamed?.Invoke(this, e);
        }

        /// <summary>
        /// Passes the folder's rename args on unchanged.
        /// </summary>
        protected virtual void OnFolderRenamed(RenamedEventArgs e)
        {
            FolderRenamed?.Invoke(this, e);
        }

        /// <summary>
        /// Paired with Snippet_Renamed: watcher events stay off between the two, so any file rename
        /// in between raises no watcher handler.
        /// </summary>
        private void Snippet_Renaming(object sender, EventArgs e)
        {
            FileSystemWatcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// Refreshes the sorted view so the renamed item moves to its new position, raises
        /// SnippetRenamed, then re-enables the watcher.
        /// </summary>
        private void Snippet_Renamed(object sender, EventArgs e)
        {
            ((CollectionViewSource.GetDefaultView(ListItemViewModels)) as ListCollectionView)?.Refresh();

            OnSnippetRenamed(e);

            FileSystemWatcher.EnableRaisingEvents = true;
        }
        
        /// <summary>
        /// Entering a folder appends its child crumb under CurrentCrumb to the trail, sets
        /// CurrentDirectory to the folder's path and rebuilds the list.
        /// </summary>
        private void Folder_Selected(object sender, EventArgs e)
        {
            if (sender is FolderViewModel folderViewModel)
            {
                BreadCrumbViewModel crumb = GetBreadCrumb(folderViewModel);
                BreadCrumbs.Add(crumb);
                OnPropertyChanged("BreadCrumbs");
                CurrentDirectory = folderViewModel.FolderPath;
                LoadSnippets();
            }
        }

        /// <summary>
        /// Renames the matching child crumb under CurrentCrumb, refreshes both sorted views, then
        /// forwards the args through FolderRenamed.
        /// </summary>
        private void Folder_Renamed(object sender, RenamedEventArgs e)
        {
            BreadCrumbViewModel breadCrumb = CurrentCrumb.Children.FirstOrDefault(child => child.Name.IsEquivalentTo(e.OldName));
            if (breadCrumb != null)
            {
                breadCrumb.Name = e.NewName;
            }

            ((CollectionViewSource.GetDefaultView(ListItemViewModels)) as ListCollectionView)?.Refresh();
            ((CollectionViewSource.GetDefaultView(CurrentCrumb.Children)) as ListCollectionView)?.Refresh();

            OnFolderRenamed(e);
        }

        /// <summary>
        /// Fills e.Data on request with a wired crumb for each subdirectory of the crumb's
        /// directory. A directory that no longer exists yields no children.
        /// </summary>
        private void BreadCrumbViewModel_ChildrenRequested(object sender, EventArgs<List<BreadCrumbViewModel>> e)
        {
            if (sender is BreadCrumbViewModel viewModel)
            {
                string path = GetPath(viewModel);

                if (Directory.Exists(path))
                {
                    string[] directories = Directory.GetDirectories(path);
                    foreach (string directory in directories)
                    {
                        BreadCrumbViewModel child = new BreadCrumbViewModel(Path.GetFileName(directory), viewModel);
                        child.ChildrenRequested += BreadCrumbViewModel_ChildrenRequested;
                        child.Selected += BreadCrumbViewModel_Selected;
                        e.Data.Add(child);
                    }
                }
            }
        }

        /// <summary>
        /// Selecting a crumb lists its directory; the trail itself is not changed here.
        /// </summary>
        private void BreadCrumbViewModel_Selected(object sender, EventArgs e)
        {
            if (sender is BreadCrumbViewModel viewModel)
            {
                CurrentDirectory = GetPath(viewModel);
                LoadSnippets();
            }
        }

        /// <summary>
        /// Handles directory creations only; new files are ignored. The existence check runs on the
        /// watcher thread and the view changes on the UI thread. A folder item is added only when
        /// the parent is CurrentDirectory, while the crumb chain is ensured at any depth from the
        /// path relative to the root.
        /// </summary>
        void FileSystemWatcher_Created(object sender, System.IO.FileSystemEventArgs e)
        {
            if (Directory.Exists(e.FullPath))
            {
                Dispatcher.Invoke(() =>
                {
                    if (Path.GetDirectoryName(e.FullPath) == CurrentDirectory)
                    {
                        AddNewFolderListItem(e.FullPath);
                    }
                    AddNewBreadCrumb(e.Name);
                });
            }
        }

        /// <summary>
        /// A deletion inside CurrentDirectory removes the matching item. Deleting an ancestor of
        /// the current directory sends the view back to the root, trimming the trail to its root
        /// crumb, which must stay for CurrentCrumb. In every case the crumb for the deleted path is
        /// removed if the tree has one.
        /// </summary>
        void FileSystemWatcher_Deleted(object sender, System.IO.FileSystemEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (Path.GetDirectoryName(e.FullPath) == CurrentDirectory)
                {
                    RemoveListItem(e.Name);
                }
                else if (CurrentDirectory.StartsWith(e.FullPath)) // Check if deleted folder is part of the current path.
                {
                    CurrentDirectory = SnippetDirectory;
                    while (BreadCrumbs.Count > 1)
                    {
                        BreadCrumbs.RemoveAt(BreadCrumbs.Count - 1);
                    }
                    LoadSnippets();
                }

                RemoveDeletedBreadCrumb(e.Name);
            });
        }

        /// <summary>
        /// Renames a listed item only when the entry sits in CurrentDirectory. The crumb rename is
        /// attempted at any depth and changes something only if the old path resolves to a crumb.
        /// </summary>
        void FileSystemWatcher_Renamed(object sender, System.IO.RenamedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (Path.GetDirectoryName(e.FullPath) == CurrentDirectory)
                {
                    RenameListItem(e.OldName, e.Name);
                }
                
                RenameBreadCrumb(e.OldName, e.Name);
            });
        }

        /// <summary>
        /// Hooks rename events on each snippet item added to the list; folder items are wired where
        /// they are created. Other actions, including the Reset raised by Clear, attach nothing.
        /// </summary>
        private void ListItemViewModels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                e.NewItems.OfType<SnippetViewModel>().ForEach((snippet) =>
                {
                    snippet.Renaming += Snippet_Renaming;
                    snippet.Renamed += Snippet_Renamed;
                });
            }
        }
        #endregion

        #region Private Classes

        /// <summary>
        /// Provides the comparer for sorting snippet view models procedurally.
        /// </summary>
        private class ListItemViewModelComparer : System.Collections.IComparer
        {
            /// <summary>
            /// Orders folders before snippets, then items marked new after the others, then names
            /// with a current-culture, case-insensitive comparison. Folders Beta and alpha sort
            /// alpha first, and a new folder sorts after existing folders but still before
            /// snippets. Arguments that are not IListItemViewModel throw.
            /// </summary>
            public int Compare(object item1, object item2)
            {
                if (item1 is FolderViewModel && item2 is SnippetViewModel)
                {
                    return -1;
                }
                if (item2 is FolderViewModel && item1 is SnippetViewModel)
                {
                    return 1;
                }
                if (item1 is IListItemViewModel listItem1 && item2 is IListItemViewModel listItem2)
                {
                    if (listItem1.IsNew)
                        return 1;
                    if (listItem2.IsNew)
                        return -1;
                    return StringComparer.CurrentCultureIgnoreCase.Compare(listItem1.Name, listItem2.Name);
                }
                throw new InvalidOperationException("Both items must implement IListItemViewModel.");
            }
        }

        /// <summary>
        /// Equality by snippet name through IsEquivalentTo. SetUniqueName uses it to test whether a
        /// name is already taken.
        /// </summary>
        private class SnippetNameComparer : System.Collections.Generic.IEqualityComparer<Snippet>
        {
            #region IEqualityComparer<Snippet> Members

            public bool Equals(Snippet x, Snippet y)
            {
                return StringExtensions.IsEquivalentTo(x.Name, y.Name);
            }

            public int GetHashCode(Snippet obj)
            {
                return obj.Name.GetHashCode();
            }

            #endregion
        }

        #endregion
    }
}
