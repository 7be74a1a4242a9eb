/*
 * Chooses whether taking a table lock waits or does not wait.
 */
namespace Telrirex.Data.Nav.CFront
{
	internal enum NavisionTableLockMode
	{
		LockWait,
		LockNoWait,
	}
}
