/*
 * Embedded COM interface for an Outlook recipient that exposes only Delete, called through DispId
 * 110.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport]
    [Guid("00063045-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Recipient
    {
        [DispId(110)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Delete();
    }
}
