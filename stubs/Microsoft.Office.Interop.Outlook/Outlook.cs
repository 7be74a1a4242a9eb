// Stands in for the Outlook interop types (Microsoft.Office.Interop.Outlook) that the AutoPilot's
// OutlookMail calls: only the members called. No Outlook here, so none of them is ever created.
using System.Collections;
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
    [Guid("00063002-0000-0000-C000-000000000046")]
    public interface _NameSpace
    {
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);

        void Logoff();

        void Logon(object Profile, object Password, object ShowDialog, object NewSession);

        SyncObjects SyncObjects { get; }
    }

    [ComImport]
    [Guid("00063006-0000-0000-C000-000000000046")]
    public interface MAPIFolder
    {
    }

    [ComImport]
    [Guid("00063086-0000-0000-C000-000000000046")]
    public interface SyncObjects : IEnumerable
    {
        SyncObject this[object Index] { get; }
    }

    [ComImport]
    [Guid("00063084-0000-0000-C000-000000000046")]
    public interface SyncObject
    {
        event SyncObjectEvents_SyncEndEventHandler SyncEnd;

        event SyncObjectEvents_OnErrorEventHandler OnError;

        void Start();
    }

    [ComImport]
    [Guid("00063045-0000-0000-C000-000000000046")]
    public interface Recipient
    {
        void Delete();
    }

    public delegate void SyncObjectEvents_SyncEndEventHandler();

    public delegate void SyncObjectEvents_OnErrorEventHandler(int Code, string Description);

    /// <summary>
    /// Only one member is declared in each of these enums; Outlook's OlItemType and
    /// OlDefaultFolders also list the other item kinds and folders.
    /// </summary>
    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlDefaultFolders
    {
        olFolderInbox = 6
    }
}
