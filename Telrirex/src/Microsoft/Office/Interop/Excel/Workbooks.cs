/*
 * Declares Excel's workbook collection as an enumerable COM interface that exposes only Count,
 * read through dispatch ID 118.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
	[ComImport]
	[Guid("000208DB-0000-0000-C000-000000000046")]
	[DefaultMember("_Default")]
	[TypeIdentifier]
	public interface Workbooks : IEnumerable
	{
		[DispId(118)]
		int Count
		{
			// This getter has no PreserveSig, so a failing HRESULT surfaces as an exception.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(118)]
			get;
		}
	}
}
