/*
 * Declares a dispatch-only COM interface with one read-only Handle at dispatch ID 0, also its
 * default member; TypeIdentifier with the GUID lets equivalent declarations count as one type.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace stdole
{
    [DefaultMember("Handle"), Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB"), TypeIdentifier, ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPictureDisp
    {
        [DispId(0)]
        int Handle
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
            get;
        }
    }
}
