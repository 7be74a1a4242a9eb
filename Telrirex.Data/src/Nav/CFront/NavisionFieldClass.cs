/*
 * Classifies a field as normal, flow field or flow filter.
 */
namespace Telrirex.Data.Nav.CFront
{
	internal enum NavisionFieldClass
	{
		Normal,
		FlowField,
		FlowFilter,
	}
}
