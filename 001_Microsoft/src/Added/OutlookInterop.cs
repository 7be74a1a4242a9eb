// Stands in for the Outlook interop types (Microsoft.Office.Interop.Outlook) that OutlookMail calls
// beside the embedded copies in src/Microsoft/Office/Interop/Outlook: only the members called.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport]
    [Guid("00063001-0000-0000-C000-000000000046")]
    public interface Application
    {
        string Version { get; }

        NameSpace GetNamespace(string Type);

        object CreateItem(OlItemType ItemType);

        void Quit();
    }

    [ComImport]
    [Guid("00063002-0000-0000-C000-000000000046")]
    public interface NameSpace : _NameSpace
    {
    }

    [ComImport]
    [Guid("00063006-0000-0000-C000-000000000046")]
    public interface MAPIFolder
    {
    }

    [ComImport]
    [Guid("00063084-0000-0000-C000-000000000046")]
    public interface SyncObject
    {
        event SyncObjectEvents_SyncEndEventHandler SyncEnd;

        event SyncObjectEvents_OnErrorEventHandler OnError;

        void Start();
    }

    public delegate void SyncObjectEvents_OnErrorEventHandler(int Code, string Description);

    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlDefaultFolders
    {
        olFolderInbox = 6
    }
}
