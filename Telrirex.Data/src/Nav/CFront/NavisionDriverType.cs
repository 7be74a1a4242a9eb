/*
 * Selects between the native driver and the SQL driver.
 */
namespace Telrirex.Data.Nav.CFront
{
	internal enum NavisionDriverType
	{
		Native,
		Sql,
	}
}
