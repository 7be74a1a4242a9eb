/*
 * Compares two filters on a table field, returning success and an out result.
 */
namespace Telrirex.Data
{
    internal delegate bool TryCompareLiteralFiltersDelegate(string table, string field, string filter1, string filter2, out int result);
}
