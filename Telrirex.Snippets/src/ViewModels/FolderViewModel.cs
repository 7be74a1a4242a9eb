/*
 * Tracks one folder on disk for a list view. FolderPath is the only stored location, and Name and
 * Path are both read from it. The item switches between a read-only text display and an editing
 * control. Creating the item with isNew creates the directory. Collapsing the editor on a new item
 * raises Renamed once. SetName checks the name, optionally moves the directory and then updates
 * FolderPath, after which it raises PropertyChanged for Name and Renamed.
 */
using TalbeTia.UI.Windows;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Snippets.Views;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Telrirex.Snippets.ViewModels
{
	internal partial class FolderViewModel : ViewModelBase, IListItemViewModel
	{
		private Visibility myTextBlockVisibility;
		private Visibility myEditingControlVisibility;
		private BitmapImage myImage;
		
		private bool myAllowDrop;
		private bool myImageTransparent;

		public event EventHandler<EventArgs> Selected;
		public event EventHandler<RenamedEventArgs> Renamed;

		public string FolderPath { get; private set; }
		private IntPtr Handle { get; set; }

		public string Name
		{
			// For example, FolderPath "C:\Snippets\Work" gives Name "Work".
			get { return System.IO.Path.GetFileName(FolderPath); }
			// Assigning Name always moves the folder on disk, while calling SetName with
			// moveFolder false updates only the model.
			set { SetName(value, true); }
		}
		public string Description { get; set; }

		public bool IsSelected { get; set; }

		public Visibility TextBlockVisibility
		{
			get { return myTextBlockVisibility; }
			set
			{
				if (myTextBlockVisibility != value)
				{
					myTextBlockVisibility = value;
					OnPropertyChanged(nameof(TextBlockVisibility));
				}
			}
		}
		public Visibility EditingControlVisibility
		{
			get { return myEditingControlVisibility; }
			set
			{
				if (myEditingControlVisibility != value)
				{
					if (value == Visibility.Collapsed)
					{
						if (IsNew)
						{
							IsNew = false;
							// Old and new name are equal because the directory already exists
							// under this name, so the event only marks the end of the new folder's
							// first edit.
							OnRenamed(new RenamedEventArgs(Name, Name));
						}
						
						TextBlockVisibility = Visibility.Visible;
					}
					else if (value == Visibility.Visible)
						TextBlockVisibility = Visibility.Collapsed;

					// Visible and Collapsed keep the two controls opposite, while Hidden leaves
					// TextBlockVisibility as it was.
					myEditingControlVisibility = value;
					OnPropertyChanged(nameof(EditingControlVisibility));
				}
			}
		}
		public BitmapImage Image
		{
			// The image is created on first access and cached in myImage, so later calls return
			// the same instance.
			get { return myImage ?? (myImage = new BitmapImage(new Uri($"pack://Application:,,,/TalbeTia.UI;component/Images/FolderSmall.png"))); }
		}
		public Color ImageOpacityMaskColor
		{
			get { return ImageTransparent ? SnippetViewModel.LightBlack : Colors.Black; }
		}
		public bool ImageTransparent
		{
			private get { return myImageTransparent; }
			set
			{
				if (myImageTransparent != value)
				{
					myImageTransparent = value;
					// The getter is private, so the change is announced for the derived colour,
					// which flips between LightBlack and Black.
					OnPropertyChanged(nameof(ImageOpacityMaskColor));
				}
			}
		}
		public bool IsNew { get; private set; }
		public bool AllowDrop
		{
			get { return myAllowDrop; }
			set
			{
				if (myAllowDrop != value)
				{
					myAllowDrop = value;
					OnPropertyChanged(nameof(AllowDrop));
				}
			}
		}
		public string Path => FolderPath;

		public FolderViewModel(string path, bool isNew, IntPtr handle)
		{
			FolderPath = path;
			Description = string.Empty;
			IsNew = isNew;
			Handle = handle;

			if (isNew)
				Directory.CreateDirectory(path);

			// These are set through the fields, so the constructor raises no PropertyChanged.
			myTextBlockVisibility = Visibility.Visible;
			myEditingControlVisibility = Visibility.Collapsed;
			myAllowDrop = true;
		}
		
		public void Select()
		{
			OnSelected(EventArgs.Empty);
		}

		public void SetName(string name, bool moveFolder)
		{
			ValidateFolderName(name);
			var oldName = Name;

			// The parent directory is kept and only the last segment is swapped, so renaming
			// "C:\Snippets\Work" to "Notes" gives "C:\Snippets\Notes".
			string newPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(FolderPath), name);

			// Over 247 characters, a message box owned by Handle is shown instead of an exception,
			// and FolderPath stays unchanged.
			if (newPath.Length > 247)
				JetMessageBoxNoHeader.Show(String.Format(StringResources.PathTooLongMessage, 247),
										   handle: Handle);
			else
			{
				// An identical path skips the move, because Directory.Move throws when source and
				// destination are the same.
				if (newPath != FolderPath)
				{
					if (moveFolder)
					{
						// A name clash in the parent directory throws BelroTiaException before
						// anything on disk is moved.
						this.CheckForExistingFolder(name);
						Directory.Move(FolderPath, newPath);
					}

					FolderPath = newPath;
				}
			}

			// This point is reached on every path through the method, including the too-long case.
			OnPropertyChanged(nameof(Name));
			OnRenamed(new RenamedEventArgs(oldName, name));
		}
		/// <summary>
		/// The method scans the folders next to this one and throws on the first whose last segment
		/// IsEquivalentTo the requested name.
		/// </summary>
		private void CheckForExistingFolder(string name)
		{
			var directoryPath = System.IO.Path.GetDirectoryName(FolderPath);
			var folderNames = Directory.GetDirectories(directoryPath);

			foreach (var folderName in folderNames)
			{
				if (System.IO.Path.GetFileName(folderName).IsEquivalentTo(name))
					throw new BelroTiaException(String.Format(StringResources.FolderNameAlreadyExistsMessage, name));
			}
		}
		protected virtual void OnSelected(EventArgs e)
		{
			// With no subscribers, the null-conditional call does nothing.
			Selected?.Invoke(this, e);
		}
		protected virtual void OnRenamed(RenamedEventArgs e)
		{
			Renamed?.Invoke(this, e);
		}
	}
}
