// Stands in for the Redemption interop types (Interop.Redemption, over Redemption.dll) that the
// AutoPilot's OutlookMail calls: only the members called. No Redemption here: none is ever created.
using System.Collections;
using System.Runtime.InteropServices;

namespace Redemption
{
    [ComImport]
    [Guid("1D235500-298B-47C9-83BB-AB7DA59F799E")]
    public interface SafeMailItem
    {
        object Item { get; set; }

        IAttachments Attachments { get; }

        string Body { get; set; }

        ISafeRecipients Recipients { get; }

        void Send();
    }

    [ComImport]
    [Guid("EAF9C514-C349-4AFE-A17B-AD967A56B4A3")]
    public interface MAPIUtils
    {
        void Cleanup();
    }

    [ComImport]
    [Guid("82B58FCB-73F3-46DC-A52D-74D3FE359702")]
    public interface IAttachments : IEnumerable
    {
        Attachment Add(object Source, object Type, object Position, object DisplayName);
    }

    [ComImport]
    [Guid("6D2B9F0A-2F1E-4C8B-9C3A-6C2B0B1F0A01")]
    public interface Attachment
    {
    }

    [ComImport]
    [Guid("6D2B9F0A-2F1E-4C8B-9C3A-6C2B0B1F0A02")]
    public interface ISafeRecipients : IEnumerable
    {
        int Count { get; }

        SafeRecipient this[object Index] { get; }

        SafeRecipient Add(object Name);
    }

    [ComImport]
    [Guid("6D2B9F0A-2F1E-4C8B-9C3A-6C2B0B1F0A03")]
    public interface SafeRecipient
    {
        int Type { get; set; }
    }
}
