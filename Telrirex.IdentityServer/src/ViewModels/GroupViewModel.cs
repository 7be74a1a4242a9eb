/*
 * A group's id, name and admin flag, as listed in SearchGroupsViewModel.
 */
using System;

namespace Telrirex.IdentityServer.ViewModels
{
    public class GroupViewModel
    {
        public Guid Uuid { get; set; }

        public string Name { get; set; }

        public bool IsAdmin { get; set; }
    }
}
