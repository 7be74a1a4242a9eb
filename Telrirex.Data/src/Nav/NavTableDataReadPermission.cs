/*
 * Table read permission; Undefined is zero, the default value.
 */
using System.Reflection;

namespace Telrirex.Data.Nav
{
	[Obfuscation(Exclude = true)]
	internal enum NavTableDataReadPermission
	{
		Undefined,
		Yes,
		Indirect
	}
}
