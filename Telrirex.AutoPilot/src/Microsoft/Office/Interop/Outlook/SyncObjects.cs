/*
 * Embedded COM interface for Outlook's sync-object collection, which callers can enumerate or
 * index.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("00063086-0000-0000-C000-000000000046")]
    [ComImport]
    [TypeIdentifier]
    public interface SyncObjects : IEnumerable
    {
        /// <summary>
        /// As DispId 0 this is the default member, and Index goes to COM as a VARIANT.
        /// </summary>
        [DispId(0)]
        SyncObject this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall)] get; }
    }
}
