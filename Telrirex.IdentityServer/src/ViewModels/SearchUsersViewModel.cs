/*
 * A user search query and the users chosen to be added.
 */
using System.Collections.Generic;

namespace Telrirex.IdentityServer.ViewModels
{
    public class SearchUsersViewModel
    {
        public string Query { get; set; }

        public List<UserViewModel> UsersToAdd { get; set; }
    }
}
