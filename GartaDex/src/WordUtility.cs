/*
 * Holds constants for Word export: a file filter, the extension, tag names and a settings path
 * built once, when the class is first initialised, under EnvironmentUtility.ApplicationDataPath.
 */
using System.IO;


namespace GartaDex
{
	public static class WordUtility
	{
		public static string WordExportSettingsFilePath { get; } = Path.Combine(EnvironmentUtility.ApplicationDataPath, WordExportSettingsFileName);

		public const string WordFileFilter = "Word Files|*.docx";
		public const string WordDocumentFileExtension = ".docx";
		/// <summary>
		/// Matches a name with at least one character before a final .docx.
		/// </summary>
		public const string EmbeddedPartNamePattern = ".+[.]docx$";
		private const string WordExportSettingsFileName = "JetWordExport.settings";
		private const string WordApplicationSubKey = @"Word.Application";
		private const string WordInteropAssemblyName = "Microsoft.Office.Interop.Word";

		public class WordTags
		{
			public const string JetTag = "JetTag";
			public const string PictureTag = "JetPicture";
		}
	}
}
