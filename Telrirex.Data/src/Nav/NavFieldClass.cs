/*
 * Field classes: the first three match NavisionFieldClass; four more follow.
 */
using System.Reflection;

namespace Telrirex.Data.Nav
{
	[Obfuscation(Exclude = true)]
	internal enum NavFieldClass
	{
		Normal,
		FlowField,
		FlowFilter,
		Dimension,
		CalcField,
		LinkField,
		FormulaField
	}
}
