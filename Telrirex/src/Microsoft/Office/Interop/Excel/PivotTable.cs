/*
 * Declares the part of Excel's pivot-table COM interface that is called through IDispatch. It has
 * a readable and writable default string value and a PivotCache method that returns the table's
 * cache.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[DefaultMember("_Default")]
	[Guid("00020872-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	public interface PivotTable
	{
		/// <summary>
		/// Dispatch ID 0 makes this the COM default member, as DefaultMember declares; the value
		/// crosses as a BSTR string.
		/// </summary>
		[DispId(0)]
		string _Default
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(0)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The result is marshaled as a COM interface pointer, which gives access to the cache's
		/// OLAP flag.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(1496)]
		[return: MarshalAs(UnmanagedType.Interface)]
		PivotCache PivotCache();
	}
}
