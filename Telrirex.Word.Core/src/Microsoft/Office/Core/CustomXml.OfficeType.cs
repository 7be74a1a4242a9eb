/*
 * COM interface for an Office custom XML node, exposing its base name read-only and its text as a
 * read-write BSTR string.
 */
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace Microsoft.Office.Core
{
    [ComImport()]
    [TypeIdentifier()]
    [Guid("000CDB04-0000-0000-C000-000000000046")]
    public interface CustomXMLNode : _IMsoDispObj
    {
        string BaseName
        {
            [DispId(0x60030002)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        string Text
        {
            [DispId(0x6003000F)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The setter uses the same DispId as the getter, so COM sees one property.
            [DispId(0x6003000F)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
