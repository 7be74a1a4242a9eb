/*
 * Keeps the console's list of users and groups in step with an account service. The list is built
 * lazily on the first read of AllUsers, and only when the data source service connection is valid.
 * UpdateUsers pushes roles and permissions back to the service, CreateUsers provisions domain
 * identities, and DeleteSelectedUsers removes the ticked ones. Each operation gets a fresh client
 * from the injected factory and disposes it when done. Reset drops the cached list so that the
 * next read of AllUsers reloads it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using TalbeTia.UI.ViewModels;
using TalbeTia.UI.Windows;
using Telrirex.Configuration.Console.Resources;
using GartaDex;
using GartaDex.Resources;
using BelviDor.Accounts.Client;
using BelviDor.Accounts.Client.ErrorInterfaces;
using BelviDor.Accounts.Shared;
using BelviDor.Shared.Client.Exceptions;
using Telrirex.Configuration.Console.Properties;
using Telrirex.Services.Shared.Models;
using GartaDex.DomainManagement;

namespace Telrirex.Configuration.Console.ViewModels
{
	/// <summary>
	/// This class provides the view model class for the user manager.
	/// This class is used to manage all users within <see cref="ConfigurationConsoleViewModel"/>.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal class UserManagerViewModel : PageViewModel
	{
		#region "Private Variables"

		/// <summary>
		/// Null means the list has not been built yet; Reset sets it back to null through the
		/// private setter to force a reload.
		/// </summary>
		private ObservableCollection<UserViewModel> myAllUsers;

		#endregion  // Private Variables

		#region "Properties"

		/// <summary>
		/// Gets the Users associated to this instance.
		/// </summary>
		public ObservableCollection<UserViewModel> AllUsers
		{
			get
			{
				// The field is assigned before ReadUsers runs, because ReadUsers reads AllUsers
				// itself; without this, that read would re-enter this branch and recurse.
				if (myAllUsers == null)
				{
					myAllUsers = new ObservableCollection<UserViewModel>();

					// When the connection is invalid, the empty list is still cached, so it is not
					// read again until Reset nulls the field.
					if (ConfigurationConsoleViewModel.DataSourceServiceConnectionIsValid)
					{
						this.ReadUsers();
					}

					this.OnPropertyChanged("AllUsers");
				}

				return myAllUsers;
			}

			private set
			{
				myAllUsers = value;
				this.OnPropertyChanged("AllUsers");
			}
		}

		/// <summary>
		/// Gets the selected users.
		/// </summary>
		public List<UserViewModel> SelectedUsers
		{
			// Builds a new snapshot list on each call, so later changes to IsSelected do not
			// affect a list already returned.
			get { return AllUsers.Where(u => u.IsSelected).ToList(); }
		}

		/// <summary>
		/// Gets whether or not this page is enabled.
		/// Users can only be loaded when the connection is valid.
		/// </summary>
		public override bool IsEnabled
		{
			get
			{
			    return ConfigurationConsoleViewModel.DataSourceServiceConnectionIsValid;
			}
            // Writes are ignored so that IsEnabled always follows the connection state.
            set { /* Do nothing; determined by the connection */ }
		}

		/// <summary>
		/// Gets the name of the resource template for the console ribbon.
		/// </summary>
		public override string RibbonTemplateName
		{
			get { return "UsersRibbonTemplate"; }
		}

		/// <summary>
		/// Set once, to the first identity matching the current Windows account, and kept across
		/// later rereads.
		/// </summary>
		private Guid? CurrentUserId { get; set; }

        /// <summary>
        /// Each call produces a new client, which every method disposes with a using block.
        /// </summary>
        private Func<AccountServiceClient> Client { get; }

	    #endregion  // Properties

		#region "Constructor"

		/// <summary>
		/// Constructs a new instance of <see cref="UserManagerViewModel"/>.
		/// </summary>
		public UserManagerViewModel(Func<AccountServiceClient> client)
			: base(ConsoleResources.UsersCaption, ConsoleResources.UserManagerToolTip, ConsoleResources.UsersCaption, ConsoleResources.UserManagerToolTip)
		{
		    this.Client = client;
		}

		#endregion  // Constructor

		#region "Functions"

		/// <summary>
		/// Reads all users and groups using BelviDor services.
		/// Also sets the current user id.
		/// </summary>
		public void ReadUsers()
		{
            JetLogger.Instance.Log();

            // Clearing first stops a reread from appending duplicates to the existing entries.
            this.AllUsers.Clear();

            try
            {
                using (var client = this.Client())
                {
                    var users = client.GetUsers().Items;
                    foreach (var user in users)
                    {
                        var vm = new UserViewModel(user);
                        this.AllUsers.Add(vm);

                        // Both the account name and the domain must match the current Windows
                        // session; the HasValue check keeps the first match.
                        if (this.CurrentUserId.HasValue == false
                            && vm.Name.IsEquivalentTo(Environment.UserName) &&
                            vm.Domain.IsEquivalentTo(Environment.UserDomainName))
                        {
                            this.CurrentUserId = user.Uuid;
                        }
                    }

                    // Groups are appended after users in the same list, wrapped in the same view
                    // model type.
                    var groups = client.GetGroups().Items;
                    foreach (var group in groups)
                    {
                        var vm = new UserViewModel(group);
                        this.AllUsers.Add(vm);
                    }
                }
            }
            catch (BelviDorServiceException ex)
            {
                JetLogger.Instance.Log(ex);
                // The error is logged and shown, and AllUsers keeps whatever identities were added
                // before the failure.
                JetMessageBox.Show(ex.GetErrorMessage(), null, template: JetDialogIcon.Information, title: ConsoleResources.MainWindowTitle);
            }
		}

		/// <summary>
		/// Updates the user's permissions and role.
		/// </summary>
		public void UpdateUsers()
		{
            JetLogger.Instance.Log();

            using (var client = this.Client())
		    {
		        // Every identity is sent to the service, not only the ones that changed, and each
		        // entry makes two calls.
		        foreach (var user in AllUsers)
		        {
                    // Groups and users go to separate service calls. IsAdmin is true only for
                    // SecurityLevel.Admin, so every other level is sent as false. The Uuid is
                    // passed as is for roles and as a string for permissions.
                    if (user.IdentityType.Value == IdentityType.Group)
                    {
                        var role = new RoleModel() {IsAdmin = user.SecurityLevel.Value == SecurityLevel.Admin };
                        client.UpdateGroupRole(user.Uuid, role);

                        var permissions = new PermissionsModel
                        {
                            CanCreateDataSources = user.CanCreateDataSources
                        };

                        client.UpdateGroupPermissions(user.Uuid.ToString(), permissions);
                    }
                    else
                    {
                        var role = new RoleModel { IsAdmin = user.SecurityLevel.Value == SecurityLevel.Admin };
                        client.UpdateUserRole(user.Uuid, role);
                        var permissions = new PermissionsModel
                        {
                            CanCreateDataSources = user.CanCreateDataSources
                        };
                    
                        client.UpdateUserPermissions(user.Uuid.ToString(), permissions);
                    }
                }
		    }

		    // There is no catch here, so a service exception reaches the caller and this save is
		    // skipped.
		    Settings.Default.Save();
        }

        /// <summary>
        /// Creates the specified users or groups from the given identity.
        /// </summary>
        /// <param name="identity"> The users or groups to create. </param>
        public void CreateUsers(IEnumerable<DomainIdentity> identity)
        {
            JetLogger.Instance.Log();

            try
            {
                using (var client = this.Client())
                {
                    var groups = identity.Where(i => i.Type == DomainIdentityType.Group).Select(
                        g => new GroupProvisionModel
                        {
                            Name = $"{g.Domain}\\{g.Name}",
                            IsAdmin = false
                        }).ToArray();

                    var users = identity.Where(i => i.Type == DomainIdentityType.User).Select(
                        u => new UserProvisionModel
                        {
                            DefaultLoginType = "ActiveDirectory",
                            DefaultUsername = $"{u.Domain}\\{u.Name}",
                            EmailAddress = u.EmailAddress,
                            FullName = u.FullName,
                            IsAdmin = false
                        }).ToArray();

                    // The service is called only when there is something to send, so an empty
                    // selection makes no calls.
                    if (users.Any())
                    {
                        client.ProvisionAccounts(users);
                    }

                    if (groups.Any())
                    {
                        client.ProvisionGroups(groups);
                    }
                }
            }
            catch (BelviDorServiceException ex)
            {
                JetLogger.Instance.Log(ex);
                JetMessageBox.Show(ex.GetErrorMessage(), null, template: JetDialogIcon.Information, title: ConsoleResources.MainWindowTitle);
            }
        }

        /// <summary>
        /// Deletes the selected users and groups.
        /// </summary>
        public void DeleteSelectedUsers()
        {
            JetLogger.Instance.Log();

            try
            {
                using (var client = this.Client())
                {
                    // The selection is split by identity type because users and groups are deleted
                    // through different calls.
                    var users = this.SelectedUsers.Where(u => u.IdentityType.Value == IdentityType.User).ToList();
                    var groups = this.SelectedUsers.Where(u => u.IdentityType.Value == IdentityType.Group).ToList();

                    if (users.Any())
                    {
                        client.DeleteUsers(users.Select(u => u.Uuid).ToArray());
                    }

                    if (groups.Any())
                    {
                        client.DeleteGroups(groups.Select(g => g.Uuid).ToArray());
                    }

                    // Local removal runs only after both service deletes succeed; if either
                    // throws, the local list is left unchanged.
                    users.Union(groups).ForEach(identity => this.AllUsers.Remove(identity));
                }
            }
            catch (BelviDorServiceException ex)
            {
                JetLogger.Instance.Log(ex);
                JetMessageBox.Show(ex.GetErrorMessage(), null, template: JetDialogIcon.Information, title: ConsoleResources.MainWindowTitle);
            }
		}

		/// <summary>
		/// Resets the connection.  This is called when the connection is reset for whatever reason.
		/// </summary>
		public void Reset()
		{
            JetLogger.Instance.Log();

            // Raised first so bound controls re-check availability even when the connection is no
            // longer valid.
            this.OnPropertyChanged("IsEnabled");
		    if (ConfigurationConsoleViewModel.DataSourceServiceConnectionIsValid)
		    {
                // A null here makes the next AllUsers read rebuild and reread the list; when the
                // connection is invalid, the old list stays in place.
                this.AllUsers = null;//That's just a re-read...don't need to reset everything else.
            }
		}

		#endregion  // Functions
	}
}
