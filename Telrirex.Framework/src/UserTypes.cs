/*
 * User kinds, valued Designer 0, Viewer 1 and Invalid 2.
 */
namespace Telrirex.Framework
{
	internal enum UserTypes
	{
		Designer = 0,
        Viewer,
        Invalid
	}
}
