/*
 * Callback type that takes a subquery string and returns its results as an object array.
 */
namespace Telrirex.Data.Ado
{
	internal delegate object[] ExecuteSubQueryDelegate(string subQuery);
}
