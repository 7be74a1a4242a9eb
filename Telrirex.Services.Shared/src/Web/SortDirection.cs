/*
 * Public sort order enum; Ascending is 0 and so the default.
 */
namespace Telrirex.Services.Shared.Web
{
	public enum SortDirection
	{
		Ascending,
		Descending
	}
}
