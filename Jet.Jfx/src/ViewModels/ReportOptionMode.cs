using System.Reflection;

namespace Telrirex.Jfx.ViewModels
{
	/// <summary>
	/// What the report options window is opened for: Editor edits the options while designing,
	/// User asks for their values before a report run (Run is the window's name for it), Select
	/// picks an option, and DropDown only reads where the options are.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum ReportOptionMode
	{
		Editor,
		User,
		Select,
		DropDown,
		Run = User
	}
}
