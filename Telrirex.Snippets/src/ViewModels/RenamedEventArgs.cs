/*
 * Carries the old and new names for FolderViewModel.Renamed, and only the public constructor sets
 * them.
 */
using System;

namespace Telrirex.Snippets.ViewModels
{
	internal class RenamedEventArgs : EventArgs
	{
		public string OldName
		{
			get;
			private set;
		}
		public string NewName
		{
			get;
			private set;
		}

		public RenamedEventArgs(string oldName, string newName) 
			: this()
		{
			OldName = oldName;
			NewName = newName;
		}

		private RenamedEventArgs()
		{
			
		}
	}
}
