/*
 * A group search query and the groups chosen to be added.
 */
using System.Collections.Generic;

namespace Telrirex.IdentityServer.ViewModels
{
    public class SearchGroupsViewModel
    {
        public string Query { get; set; }

        public List<GroupViewModel> GroupsToAdd { get; set; }
    }
}
