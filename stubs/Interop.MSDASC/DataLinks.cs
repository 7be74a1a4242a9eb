// Stand-in for the Interop.MSDASC COM interop assembly (the OLE DB "Data Link Properties" dialog of
// Windows), which NuGet does not serve. No such dialog exists here: both prompts answer as if the
// user cancelled.
namespace Interop.MSDASC
{
    public class DataLinks
    {
        /// <summary>The native owner window of the dialog.</summary>
        public int hWnd { get; set; }

        /// <summary>Shows a blank connection dialog; null means cancelled.</summary>
        public object PromptNew()
        {
            return null;
        }

        /// <summary>Edits the given ADO connection; false means cancelled.</summary>
        public bool PromptEdit(ref object connection)
        {
            return false;
        }
    }
}
