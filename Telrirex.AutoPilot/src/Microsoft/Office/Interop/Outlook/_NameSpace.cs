/*
 * Embedded COM interface for the Outlook session namespace, with methods to log on and off, fetch
 * a default folder and reach the sync objects. Callers log on before using folders and log off
 * when finished.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("00063002-0000-0000-C000-000000000046")]
    [ComImport]
    [TypeIdentifier]
    public interface _NameSpace
    {
        /// <summary>
        /// Returns the folder that Outlook assigns to the given OlDefaultFolders kind.
        /// </summary>
        [DispId(8459)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MAPIFolder GetDefaultFolder([In] OlDefaultFolders FolderType);

        [DispId(8454)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Logoff();

        /// <summary>
        /// Every argument is an optional VARIANT, so C# callers may leave any of them out and COM
        /// interop sends Type.Missing in its place.
        /// </summary>
        [DispId(8453)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Logon(
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Profile,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Password,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object ShowDialog,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object NewSession);

        /// <summary>
        /// Read-only COM property returning the sync-object collection.
        /// </summary>
        [DispId(8472)]
        SyncObjects SyncObjects { [DispId(8472)] [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
