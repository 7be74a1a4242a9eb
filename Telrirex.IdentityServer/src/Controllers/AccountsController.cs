/*
 * An MVC controller that serves an account-administration page plus JSON and POST endpoints for
 * listing, searching, provisioning, updating and deleting users and groups. Reads of existing
 * accounts go through GetCurrentUsers and GetCurrentGroups, which query the account service.
 * Directory searches go through Search, and their hits are filtered against existing accounts and
 * against the caller's pending list before being offered in a dropdown. Each write action obtains
 * its own account service client, makes its calls, and disposes the client inside a using block
 * before returning 200. The configured authentication type decides the default login type of new
 * users, and whether Office 365 or Windows logins are added, changed or removed.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using BelviDor.Accounts.Client;
using BelviDor.Accounts.Shared;
using GartaDex;
using GartaDex.Identity;
using Telrirex.IdentityServer.DomainManagement;
using Telrirex.IdentityServer.Extensions;
using Telrirex.IdentityServer.Services;
using Telrirex.IdentityServer.ViewModels;
using Telrirex.Services.Shared.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;


namespace Telrirex.IdentityServer.Controllers
{
    /// <summary>
    /// Every action here requires a user authenticated through the OpenIdConnect scheme; the admin
    /// check is made separately, and only inside Index.
    /// </summary>
    [Authorize(AuthenticationSchemes = "OpenIdConnect")]
    public class AccountsController : Controller
    {
        readonly Microsoft.Extensions.Configuration.IConfiguration myConfiguration;
        readonly IJetAccountServiceClientProvider myAccountServiceClientProvider;
        readonly IDomainSearcherFactory myDomainSearcherFactory;


        public AccountsController(Microsoft.Extensions.Configuration.IConfiguration configuration, IJetAccountServiceClientProvider serviceClientProvider, 
                                  IDomainSearcherFactory domainSearcherFactory)
        {
            myConfiguration = configuration;
            myAccountServiceClientProvider = serviceClientProvider;
            // Only this dependency is null-checked, so a missing domain searcher factory fails
            // when the controller is constructed rather than on the first search.
            myDomainSearcherFactory = domainSearcherFactory ?? throw new System.ArgumentNullException(nameof(domainSearcherFactory));
        }


        // GET: Accounts
        public IActionResult Index()
        {
            var principal = new JetPrincipal(User);

            // A non-admin is sent to the not-found page, so the page appears not to exist rather
            // than being reported as forbidden.
            if (!principal.IsAdmin)
                return Redirect("/Error/NotFound");

            ViewBag.CurrentUserFullName = principal.FullName;
            ViewBag.CurrentUserIsAdmin = principal.IsAdmin;
            // The enum is cast to int so the view receives a plain number.
            ViewBag.AuthenticationType = (int) myConfiguration.GetAuthenticationType();
            ViewBag.IsOffice365Configured = myConfiguration.IsOffice365Configured();
            ViewBag.CurrentUserUuid = principal.UserUuid;
            ViewBag.SessionTimeoutMinutes = myConfiguration.GetSessionTimeoutMinutes();

            return View();
        }


        // POST: Accounts/UsersGrid
        [HttpPost]
        public async Task<ActionResult> UsersGrid([FromBody] DataRequest request)
        {
            var authenticationType = myConfiguration.GetAuthenticationType();
            var users = await GetCurrentUsers(authenticationType);
            // The full current user list and the grid request are passed to ToDataRequestResult,
            // with FullName as the selector it is given.
            return Json(users.ToDataRequestResult(request, u => u.FullName));
        }


        // POST: Accounts/GroupsGrid
        [HttpPost]
        public async Task<ActionResult> GroupsGrid([FromBody] DataRequest request)
        {
            var groups = await GetCurrentGroups();
            return Json(groups.ToDataRequestResult(request, g => g.Name));
        }


        // POST: Accounts/SearchUsers
        [HttpPost]
        public async Task<JsonResult> SearchUsers([FromBody] SearchUsersViewModel search)
        {
            var authenticationType = myConfiguration.GetAuthenticationType();
            // The directory is searched with the raw query text, and each hit is wrapped in a
            // UserViewModel built for the configured authentication type.
            var users = Search(s => s.SearchUsers(search.Query));
            var results = users.Select(u => new UserViewModel(u, authenticationType)).ToList();

            var currentUsers = await GetCurrentUsers(authenticationType);

            // Drops hits that are already accounts or already staged by the caller, so the
            // dropdown offers only new names. For example, if a search returns anna and annie,
            // anna already exists and annie is in UsersToAdd, the result is empty. Matching uses
            // exact string equality on Username.
            results.RemoveAll(r => currentUsers.Any(c => c.Username == r.Username) ||
                search.UsersToAdd.Any(a => a.Username == r.Username));

            return Json(results.Select(r => new SearchDropdownItemViewModel {Id = r.Username, Name = r.FullName, Data = r}));
        }


        // POST: Accounts/SearchGroups
        [HttpPost]
        public async Task<JsonResult> SearchGroups([FromBody] SearchGroupsViewModel search)
        {
            var groups = Search(s => s.SearchGroups(search.Query));
            // Domain groups are qualified as Domain\Name, so Domain "CORP" and Name "Sales" gives
            // "CORP\Sales", while an empty domain leaves just "Sales". New groups start as
            // non-admin.
            var results = groups.Select(u => new GroupViewModel { Name = string.IsNullOrEmpty(u.Domain) ? u.Name : $"{u.Domain}\\{u.Name}", IsAdmin = false}).ToList();

            var currentGroups = await GetCurrentGroups();

            results.RemoveAll(r => currentGroups.Any(c => c.Name == r.Name) || search.GroupsToAdd.Any(a => a.Name == r.Name));

            // The dropdown Id is the name with spaces removed, so "CORP\Sales Team" gets the Id
            // "CORP\SalesTeam", while the displayed Name keeps its spaces.
            return Json(results.Select(r => new SearchDropdownItemViewModel { Id = r.Name.Replace(" ", ""), Name = r.Name, Data = r }));
        }


        // POST Accounts/SaveUsersToAdd
        [HttpPost]
        public async Task<ActionResult> SaveUsersToAdd([FromBody] UserViewModel[] usersToAdd)
        {
            var authenticationType = myConfiguration.GetAuthenticationType();

            using (var client = await myAccountServiceClientProvider.GetAccountServiceClientAsync())
            {
                // All users are provisioned in one call. Each user's default login type is the
                // configured authentication type, and their chosen username becomes the default
                // username.
                client.ProvisionAccounts(usersToAdd.Select(u => new UserProvisionModel
                {
                    FullName = u.FullName,
                    EmailAddress = u.EmailAddress,
                    DefaultUsername = u.Username,
                    DefaultLoginType = authenticationType.ToDataMemberString(),
                    IsAdmin = u.IsAdmin,
                    Password = u.Password
                }).ToArray());

                var isBasic = authenticationType == ServiceAuthenticationType.Jet;
                var isO365Configured = myConfiguration.IsOffice365Configured();
                var usersWithO365 = usersToAdd.Where(u => !string.IsNullOrWhiteSpace(u.Office365EmailAddress));

                // Office 365 logins are attached only in Jet mode, only when Office 365 is
                // configured, and only for users who entered a non-blank Office 365 address.
                if (isBasic && isO365Configured && usersWithO365.Count() > 0)
                {
                    // The user list is read again after provisioning, so that newly created
                    // accounts can be found along with their Uuids.
                    var users = client.GetUsers().Items;
                    usersWithO365.ForEach(u =>
                    {
                        // A new account is matched by the username of its first login against the
                        // submitted Username. A submitted user with no match is skipped without
                        // error.
                        var existingUser = users.FirstOrDefault(uu => uu.Logins.FirstOrDefault()?.Username == u.Username);

                        if (existingUser != null)
                            client.UpsertUserLogin(existingUser.Uuid, new LoginModel
                            {
                                AuthenticationType = ServiceAuthenticationType.Office365.ToDataMemberString(),
                                Username = u.Office365EmailAddress
                            });
                    });
                }
            }

            return Ok();
        }


        // POST: Accounts/SaveGroupsToAdd
        [HttpPost]
        public async Task<ActionResult> SaveGroupsToAdd([FromBody] GroupViewModel[] groupsToAdd)
        {
            using (var client = await myAccountServiceClientProvider.GetAccountServiceClientAsync())
            {
                // Only the name and admin flag are sent; the group's Uuid from the view model is
                // not used when provisioning.
                client.ProvisionGroups(groupsToAdd.Select(g => new GroupProvisionModel
                {
                    Name = g.Name,
                    IsAdmin = g.IsAdmin
                }).ToArray());
            }

            return Ok();
        }


        // POST: Accounts/DeleteUsers
        [HttpPost]
        public async Task<ActionResult> DeleteUsers([FromBody] UserViewModel[] usersToDelete)
        {
            using (var client = await myAccountServiceClientProvider.GetAccountServiceClientAsync())
            {
                // Deletion is by Uuid alone, so the other fields of each submitted user are
                // ignored.
                client.DeleteUsers(usersToDelete.Select(u => u.Uuid).ToArray());
            }

            return Ok();
        }


        // POST: Accounts/DeleteGroups
        [HttpPost]
        public async Task<ActionResult> DeleteGroups([FromBody] GroupViewModel[] groupsToDelete)
        {
            using (var client = await myAccountServiceClientProvider.GetAccountServiceClientAsync())
            {
                client.DeleteGroups(groupsToDelete.Select(u => u.Uuid).ToArray());
            }

            return Ok();
        }


        // POST: Accounts/UpdateUserDetails
        [HttpPost]
        public async Task<ActionResult> UpdateUserDetails([FromBody] UserViewModel user)
        {
            using (var client = await myAccountServiceClientProvider.GetAccountServiceClientAsync())
            {
                var authenticationType = myConfiguration.GetAuthenticationType();
                var isBasic = authenticationType == ServiceAuthenticationType.Jet;
                var isWindows = authenticationType == ServiceAuthenticationType.Windows;
                var isO365Configured = myConfiguration.IsOffice365Configured();

                // Profile and role are always written first, whatever the authentication type.
                // Login changes below depend on the configured mode.
                client.UpdateUserProfile(user.Uuid, new ProfileModel { FullName = user.FullName, EmailAddress = user.EmailAddress });
                client.UpdateUserRole(user.Uuid, new RoleModel { IsAdmin = user.IsAdmin });

                // In Jet mode with Office 365 configured, a non-blank address adds or replaces the
                // Office 365 login, while a blank or whitespace address deletes that login.
                if (isBasic && isO365Configured)
                {
                    if (!string.IsNullOrWhiteSpace(user.Office365EmailAddress))
                    {
                        client.UpsertUserLogin(user.Uuid, new LoginModel
                        {
                            AuthenticationType = ServiceAuthenticationType.Office365.ToDataMemberString(),
                            Username = user.Office365EmailAddress
                        });
                    }
                    else
                    {
                        client.DeleteLogin(user.Uuid, ServiceAuthenticationType.Office365.ToDataMemberString());
                    }
                }
                else if (isWindows)
                {
                    // In Windows mode, the Windows login's username is set to the submitted
                    // Username. The password is changed only when a non-empty one is sent. In any
                    // other mode, including Jet without Office 365, only the profile and role
                    // change.
                    client.UpsertUserLogin(user.Uuid, new LoginModel
                    {
                        AuthenticationType = ServiceAuthenticationType.Windows.ToDataMemberString(),
                        Username = user.Username
                    });

                    if (!string.IsNullOrEmpty(user.Password))
                        client.UpdatePassword(user.Uuid, user.Password);
                }
            }

            return Ok();
        }


        // POST: Accounts/UpdateUserPassword
        [HttpPost]
        public async Task<ActionResult> UpdateUserPassword(string password)
        {
            using (var client = await myAccountServiceClientProvider.GetAccountServiceClientAsync())
            {
                // With no [FromBody] attribute, the password is bound from the query string or
                // form rather than from a JSON body. No user Uuid is passed to this client call.
                client.UpdateUserPassword(password);
            }

            return Ok();
        }


        // POST: Accounts/UpdateGroupDetails
        [HttpPost]
        public async Task<ActionResult> UpdateGroupDetails([FromBody] GroupViewModel groupToUpdate)
        {
            using (var client = await myAccountServiceClientProvider.GetAccountServiceClientAsync())
            {
                // Only the admin flag is updated; the group name is left as it is.
                client.UpdateGroupRole(groupToUpdate.Uuid, new RoleModel { IsAdmin = groupToUpdate.IsAdmin });
            }

            return Ok();
        }


        // POST: Accounts/GetUsers
        [HttpPost]
        public async Task<ActionResult> GetUsers()
        {
            using (await myAccountServiceClientProvider.GetAccountServiceClientAsync())
            {
                var authenticationType = myConfiguration.GetAuthenticationType();
                // Returns the same mapped user list that UsersGrid uses, without applying a grid
                // request to it.
                var users = await GetCurrentUsers(authenticationType);
                return Json(users);
            }
        }


        // GET: Accounts/TouchUserSession
        // Needed just to wake up the session so that app will not timeout...
        [HttpGet]
        public ActionResult TouchUserSession()
        {
            return Ok();
        }


        /// <summary>
        /// Shared by UsersGrid, SearchUsers and GetUsers. Each account from the service is mapped
        /// through the UserViewModel constructor, using the given authentication type.
        /// </summary>
        async Task<System.Collections.Generic.IEnumerable<UserViewModel>> GetCurrentUsers(ServiceAuthenticationType authenticationType)
        {
            using (var client = await myAccountServiceClientProvider.GetAccountServiceClientAsync())
            {
                return client.GetUsers().Items.Select(u => new UserViewModel(u, authenticationType));
            }
        }


        /// <summary>
        /// Maps each group's Uuid, Name and IsAdmin. GroupsGrid and SearchGroups both use this
        /// list, the second to exclude groups that already exist.
        /// </summary>
        async Task<System.Collections.Generic.IEnumerable<GroupViewModel>> GetCurrentGroups()
        {
            using (var client = await myAccountServiceClientProvider.GetAccountServiceClientAsync())
            {
                return client.GetGroups().Items.Select(g => new GroupViewModel { Uuid = g.Uuid, Name = g.Name, IsAdmin = g.IsAdmin });
            }
        }


        /// <summary>
        /// Opens a domain searcher for one call, passes it to the given function, and disposes it
        /// when the function returns or throws. SearchUsers and SearchGroups both go through here.
        /// </summary>
        System.Collections.Generic.IList<GartaDex.DomainManagement.DomainIdentity> Search(System.Func<GartaDex.DomainManagement.IDomainSearcher, 
            System.Collections.Generic.IList<GartaDex.DomainManagement.DomainIdentity>> searchFunction)
        {
            using (var searcher = myDomainSearcherFactory.GetDomainSearcher())
            {
                return searchFunction(searcher);
            }
        }
    }
}
