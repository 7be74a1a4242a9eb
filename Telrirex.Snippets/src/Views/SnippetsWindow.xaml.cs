using TalbeTia.UI.Windows;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Telrirex.Snippets.ViewModels;
using System.Windows.Interop;
using GartaDex;
using Telrirex.Framework;
using System.Linq;

namespace Telrirex.Snippets.Views
{
    /// <summary>
    /// Window to list snippets and create new ones
    /// </summary>
    partial class SnippetsWindow : JetRibbonWindow
    {
        #region Private properties
        /// <summary>
        /// The point is measured against the list view so the move distance in Item_MouseMove uses
        /// the same coordinates.
        /// </summary>
        Point DragStartPoint { get; set; }
        IListItemViewModel DraggedItemViewModel { get; set; }
        /// <summary>
        /// Stays true for the whole blocking DoDragDrop call so further mouse moves do not start a
        /// nested drag.
        /// </summary>
        bool MouseDragging { get; set; }

        SnippetsViewModel ViewModel => (SnippetsViewModel)DataContext;
        Action<Snippet> SetDraggedSnippet { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for snippet list window
        /// </summary>
        public SnippetsWindow(Action<Snippet> setDraggedSnippet)
        {
            InitializeComponent();
            DataContext = new SnippetsViewModel(Handle, Dispatcher);
            SetDraggedSnippet = setDraggedSnippet;

            Title = GartaDex.Resources.StringResources.SnippetsCaption;

            WindowInteropHelper helper = new(this);
            // Makes the spreadsheet window this window's owner, so this window stays above it.
            helper.Owner = ExcelContext.Instance.Handle;
            ViewModel.SnippetRenamed += Item_Renamed;
            ViewModel.FolderRenamed += Item_Renamed;
        }
        #endregion

        #region Private functions
        /// <summary>
        /// The description text binding uses an explicit update trigger, so edits reach the view
        /// model only when this runs.
        /// </summary>
        void UpdateTextBindingSource(TextBox textBox)
        {
            //Get binding expression for the snippet text box
            var binding = BindingOperations.GetBindingExpressionBase(textBox, TextBox.TextProperty);

            //Update the source so that the description update ncessary functions get executed
            binding?.UpdateSource();
        }

        void BeginDragDrop()
        {
            if (DraggedItemViewModel == null)
            {
                return;
            }

            // Set before the snippet handoff and the drag call so mouse moves raised in between
            // cannot start a second drag.
            MouseDragging = true;
            string dropString = string.Empty;

            //If the dragged item is a snippet
            if (DraggedItemViewModel is SnippetViewModel draggedSnippet)
            {
                // A clone is handed over so a drop onto the sheet does not work on the snippet
                // held by this list.
                SetDraggedSnippet(draggedSnippet.Snippet.Clone());

                //Get drag drop string for drag drop operation
                dropString = draggedSnippet.Snippet.GetDropString();
            }

            if (DraggedItemViewModel is FolderViewModel draggedFolder)
            {
                dropString = draggedFolder.FolderPath;
            }

            //Enable drag and drop for folders
            EnableFolderDrop();

            //Initiate drag drop operation
            try
            {
                // DoDragDrop blocks until the drop or cancel; the finally resets MouseDragging
                // even when the call throws.
                DragDrop.DoDragDrop(SnippetsListView, dropString, DragDropEffects.Move);
            }
            catch (COMException ex)
            {
                JetLogger.Instance.Log(ex);
            }
            finally
            {
                MouseDragging = false;
            }
        }

        void EnableFolderDrop()
        {
            //Allow dragging directly to folders
            ViewModel.ListItemViewModels.Where(listItem => listItem is FolderViewModel).ForEach(item =>
            {
                FolderViewModel folder = (FolderViewModel)item;
                folder.AllowDrop = true;
            });
        }

        void FolderDragEnter(DragEventArgs e, FolderViewModel destinationFolder, FolderViewModel draggedFolder)
        {
            //If drop is allowed then
            if ((string)e.Data.GetData(typeof(string)) == draggedFolder.FolderPath && draggedFolder.FolderPath != destinationFolder.FolderPath)
            {
                //Allow the drag and set neccessary visual feedback
                e.Effects = DragDropEffects.Move;
                destinationFolder.AllowDrop = true;
            }
            else
            {
                //Else show visual feedback that drop is not allowed
                e.Effects = DragDropEffects.None;
                destinationFolder.AllowDrop = false;
            }
        }

        void SnippetDragEnter(DragEventArgs e, SnippetViewModel draggedSnippet)
        {
            //If drop is allowed then
            if ((string)e.Data.GetData(typeof(string)) == draggedSnippet.Snippet.GetDropString())
            {
                //Allow the drag and set neccessary visual feedback
                e.Effects = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Gives the same string BeginDragDrop put in the payload, used to check a drop came from
        /// the current drag; empty when nothing is being dragged.
        /// </summary>
        string GetDraggedItemDropString()
        {
            if (DraggedItemViewModel is SnippetViewModel draggedSnippet)
            {
                return draggedSnippet.Snippet.GetDropString();
            }

            if (DraggedItemViewModel is FolderViewModel draggedFolder)
            {
                return draggedFolder.FolderPath;
            }

            return string.Empty;
        }
        #endregion

        #region Event Handlers
        void SnippetsUserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (ViewModel != null)
                {
                    //If there is no CurrentItem(no item is selected)
                    //or if the selected item is not being ediited
                    //Clear the cut
                    if (ViewModel.CurrentItem == null || ViewModel.CurrentItem.EditingControlVisibility == Visibility.Collapsed)
                    {
                        ViewModel.ClearCut();
                        return;
                    }
                }
            }

            if (e.Key == Key.F1)
            {
                JetHelpManager.ShowHelp(JetHelpTopics.Snippets);
            }
        }

        void Item_Renamed(object sender, EventArgs e)
        {
            //Scroll renamed item into view
            SnippetsListView.ScrollIntoView(SnippetsListView.SelectedItem);
        }

        void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Allow snippets to be renamed by double clicking on the textblock
            IListItemViewModel listItem = null;

            if (sender is TextBlock textBlock)
            {
                listItem = textBlock.DataContext as IListItemViewModel;
            }
            else if (sender is Border border)
            {
                listItem = border.DataContext as IListItemViewModel;
            }

            if (listItem != null)
            {
                //Double clicking
                if (e.ClickCount == 2)
                {
                    //Make sure snippets can only have their names changed
                    if (listItem is SnippetViewModel)
                    {
                        listItem.EditingControlVisibility = Visibility.Visible;
                        ViewModel.UpdateDescriptionTextBox();
                        e.Handled = true;
                    }
                    //Select folder to enable snippets to be added in the folder
                    else if (listItem is FolderViewModel folder)
                    {
                        folder.Select();
                    }
                }
                else
                {
                    //Prepare drag control
                    DragStartPoint = e.GetPosition(SnippetsListView);
                    // A single click only records where a drag might start; the drag begins in
                    // Item_MouseMove after the system minimum distance.
                    DraggedItemViewModel = listItem;
                }
            }
        }

        void Item_MouseMove(object sender, MouseEventArgs e)
        {
            //Check that it is a left mouse click
            if (e.LeftButton == MouseButtonState.Pressed && !MouseDragging)
            {
                Point position = e.GetPosition(SnippetsListView);

                //Only register a drag if the mouse moves beyond the min drag distance
                if (Math.Abs(position.X - DragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - DragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    //Start drag operation
                    BeginDragDrop();
                }
            }
        }

        void Item_DragEnter(object sender, DragEventArgs e)
        {
            //Check if SnippetListViewItem
            if (sender is ListViewItem item)
            {
                //If list iterm is a folder
                if (item.DataContext is FolderViewModel destinationFolder)
                {
                    //Get data from drag operation
                    if (e.Data.GetDataPresent(typeof(string)))
                    {
                        // Neither branch sets Effects for any other dragged item, so the default
                        // drag effect is used.
                        switch (DraggedItemViewModel)
                        {
                            case SnippetViewModel draggedSnippet:
                                SnippetDragEnter(e, draggedSnippet);
                                break;

                            case FolderViewModel draggedFolder:
                                FolderDragEnter(e, destinationFolder, draggedFolder);
                                break;
                        }
                    }
                }
            }
        }

        void Item_Drop(object sender, DragEventArgs e)
        {
            //Check if SnippetListViewItem
            if (sender is ListViewItem item)
            {
                //If list iterm is a folder
                if (item.DataContext is FolderViewModel destinationFolder)
                {
                    //Perform move operation
                    if (e.Data.GetDataPresent(typeof(string)))
                    {
                        string dropString = (string)e.Data.GetData(typeof(string));
                        string draggedItemDropString = GetDraggedItemDropString();

                        // The payload is checked against the current dragged item so a stale or
                        // foreign string never triggers a move.
                        if (DraggedItemViewModel != null && dropString == draggedItemDropString)
                        {
                            ViewModel.Move(DraggedItemViewModel, destinationFolder);
                        }
                    }
                }
            }
        }

        void EditingControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //Get sender
            if (e.NewValue is bool currentlyVisible && currentlyVisible)
            {
                TextBox ctl = (TextBox)sender;
                // The rename box gets focus and has its text selected as soon as it appears, so
                // typing replaces the whole name.
                ctl.Focus();
                ctl.SelectAll();
            }
        }

        void EditingControl_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            IListItemViewModel viewModel = (IListItemViewModel)txt.DataContext;

            //While editing
            if (e.Key == Key.Return)
            {
                //Set the name and display the text block
                viewModel.Name = txt.Text;
                viewModel.EditingControlVisibility = Visibility.Collapsed;
                ViewModel.UpdateDescriptionTextBox();
            }
            else if (e.Key == Key.Escape)
            {
                //Display the text block
                viewModel.EditingControlVisibility = Visibility.Collapsed;
                ViewModel.UpdateDescriptionTextBox();
            }
        }

        void SnippetsListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // An earlier press must not leave a drag candidate; an item press sets it again afterwards.
            DraggedItemViewModel = null;
            // The hit test returns the ScrollViewer only when the click lands on empty list space
            // rather than on an item.
            ScrollViewer view = (SnippetsListView.InputHitTest(e.GetPosition(SnippetsListView)) as ScrollViewer);

            if (view != null)
            {
                //Update description on focus lost if the description box is not empty
                if (DescriptionTextBox.FontStyle != FontStyles.Italic)
                {
                    UpdateTextBindingSource(DescriptionTextBox);
                }

                //If clicked outside selected items, clear selection
                SnippetsListView.Focus();
                SnippetsListView.UnselectAll();
                view.Focus();
            }
        }

        void SnippetsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Stop editing control from being visible on all non-selected items
            foreach (IListItemViewModel listItem in ((SnippetsViewModel)SnippetsListView.DataContext).ListItemViewModels)
            {
                // Null when the item's container is not generated, for example because
                // virtualization left it off screen.
                ListViewItem container = (SnippetsListView.ItemContainerGenerator.ContainerFromItem(listItem) as ListViewItem);

                if (!listItem.IsSelected)
                {
                    //Stop the renaming textboxes from showing
                    listItem.EditingControlVisibility = Visibility.Collapsed;
                }
                else
                {
                    //Give selected item keyboard focus
                    FocusManager.SetFocusedElement(this, container);
                    Keyboard.Focus(container);
                }
            }

            //scroll selected item into view
            SnippetsListView.ScrollIntoView(SnippetsListView.SelectedItem);
        }

        void DescriptionTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            //Set description focused flag
            ViewModel.DescriptionKeyboardFocused = true;
        }

        void DescriptionTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            //Force binding to update on Focus to enable trigger the property changed on the viewmodel
            UpdateTextBindingSource(DescriptionTextBox);

            //Unset description focused flag
            ViewModel.DescriptionKeyboardFocused = false;
        }

        void DescriptionTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (ViewModel != null && ViewModel.CurrentItem != null)
                {
                    //Ensure that the binding is updated before restoring the description
                    UpdateTextBindingSource(DescriptionTextBox);

                    //Close editing control and restore description
                    ViewModel.CurrentItem.EditingControlVisibility = Visibility.Collapsed;
                    ViewModel.UpdateDescriptionTextBox();
                }
            }
        }

        void BreadCrumbControl_BreadCrumbDrop(object sender, BreadCrumbDropEventArgs e)
        {
            //Get data from drag operation
            if (e.Data.GetDataPresent(typeof(string)))
            {
                string dropString = (string)e.Data.GetData(typeof(string));
                string draggedItemDropString = GetDraggedItemDropString();

                if (DraggedItemViewModel != null && dropString == draggedItemDropString)
                {
                    ViewModel.Move(DraggedItemViewModel, e.BreadCrumb);
                }
            }
        }

        void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            //Allow commands if there is a ListItemViewModel to operate on
            e.CanExecute = ViewModel != null && ViewModel.CurrentItem != null;
            e.Handled = true;
        }

        void PasteCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Paste is offered only when the clipboard holds a file drop list.
            e.CanExecute = Clipboard.ContainsFileDropList();
            e.Handled = true;
        }

        void ReplaceCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            //Allow replacing only on snippets
            e.CanExecute = ViewModel != null && ViewModel.CurrentItem != null && ViewModel.CurrentItem is SnippetViewModel;
            e.Handled = true;
        }

        void NewCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        void CutCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.Cut();
        }

        void CopyCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.Copy();
        }

        void PasteCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.Paste();
        }

        void DeleteCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel?.Delete();
        }

        void ReplaceCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel?.ReplaceSnippet();
        }

        void RenameCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ViewModel != null && ViewModel.CurrentItem != null)
            {
                ViewModel.CurrentItem.EditingControlVisibility = Visibility.Visible;
                ViewModel.UpdateDescriptionTextBox();
            }
        }

        void NewSnippetCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //Clear selection to correct current path to folder root
            SnippetsListView.UnselectAll();

            //Give the snippet list control focus to open the new snippet at focus
            SnippetsListView.Focus();

            //Create new snippet
            ViewModel.NewSnippet();
        }

        void NewFolderCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //Clear selection to correct current path to folder root
            SnippetsListView.UnselectAll();

            //Give the snippet list control focus to open the new folder at focus
            SnippetsListView.Focus();

            //Create new folder
            ViewModel.NewFolder();
        }

        void SnippetWindow_Closed(object sender, EventArgs e)
        {
            //Clean up resources
            ViewModel.Dispose();
        }
        #endregion
    }
}
