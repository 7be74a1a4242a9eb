/*
 * Defines a dispatch-only COM interface that lets a late-bound caller pass table, field and
 * product names as BSTR strings and get or set a product count held as a string.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace Telrirex.GpUpdater
{
    [ComVisible(true)]
    [Obfuscation(Exclude = true)]
    [Guid("252F0CB1-9A66-4fce-A198-CC71DC33685B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]

    public interface IGpParamHandler
    {
        /// <summary>
        /// Callers invoke members by these dispatch IDs rather than by position, so each ID must
        /// stay unique and unchanged even though the order here differs.
        /// </summary>
        [DispId(3)]
        void AddTable([MarshalAs(UnmanagedType.BStr)]string table);

        [DispId(4)]
        void AddField([MarshalAs(UnmanagedType.BStr)]string field);

        [DispId(2)]
        void AddProduct([MarshalAs(UnmanagedType.BStr)]string product);

        [DispId(1)]
        System.String ProductCount { get; set; }

    
    }
}
