/*
 * Names specific driver error numbers; None (zero) means no error.
 */
namespace Telrirex.Data.Nav.CFront
{
	internal enum NavisionAllowedError
	{
		KeyNotFound = 85132271,
		None = 0,
		RecordExists = 85132273,
		RecordNotFound = 85132272,
		TableNotFound = 85132272
	}
}
