/*
 * Declares Excel's pivot-cache COM interface for late-bound IDispatch calls, exposing only the
 * read-only OLAP flag, which is fetched through dispatch ID 2077.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("0002441C-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	public interface PivotCache
	{
		[DispId(2077)]
		bool OLAP
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(2077)]
			get;
		}
	}
}
