/*
 * Embedded COM interface for an attachments collection. It can be enumerated, it has "_Item" as
 * its default member, and it adds attachments through Add.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Redemption
{
    [ComImport]
    [DefaultMember("_Item")]
    [Guid("82B58FCB-73F3-46DC-A52D-74D3FE359702")]
    [TypeIdentifier]
    public interface IAttachments : IEnumerable
    {
        /// <summary>
        /// Only Source is required. Type, Position and DisplayName are optional VARIANTs, and COM
        /// receives Type.Missing for any that are left out.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(101)]
        Attachment Add(
            [In] [MarshalAs(UnmanagedType.Struct)] object Source,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Type,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Position,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object DisplayName);
    }
}
