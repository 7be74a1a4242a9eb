using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Snippets.ViewModels
{
	internal partial class FolderViewModel
	{
		/// <summary>
		/// Refuses a blank name and a name holding a character that a folder name may not hold.
		/// </summary>
		private static void ValidateFolderName(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
				throw new BelroTiaException(StringResources.BlankFolderNameMessage);
			if (name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
				throw new BelroTiaException(StringResources.InvalidFileNameMessage);
		}
	}
}
