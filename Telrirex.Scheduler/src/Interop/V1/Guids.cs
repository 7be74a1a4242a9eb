/*
 * Holds the GUIDs that Marshal.GenerateGuidForType reports for ITask and ComTask, computed once.
 */
using System;
using System.Runtime.InteropServices;

namespace Telrirex.Scheduler.Interop.V1
{
	internal static class Guids
	{
		internal static readonly Guid ITaskGuid = Marshal.GenerateGuidForType(typeof(ITask));
		internal static readonly Guid TaskGuid = Marshal.GenerateGuidForType(typeof(ComTask));
	}
}
