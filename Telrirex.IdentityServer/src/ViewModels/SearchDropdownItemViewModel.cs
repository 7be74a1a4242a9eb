/*
 * One dropdown entry for search results: an id, a display name and attached data of any type.
 */
namespace Telrirex.IdentityServer.ViewModels
{
    public class SearchDropdownItemViewModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public object Data { get; set; }
    }
}
