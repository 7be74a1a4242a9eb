/*
 * Carries one user's display data, as listed in SearchUsersViewModel. It is built either from a
 * stored account or from a directory identity. From a stored account, the username comes from the
 * login matching the requested authentication type, and the Office 365 address comes from the
 * Office 365 login. From a directory identity, the username is the O365 address or DOMAIN\name. In
 * both cases a blank full name falls back to the username.
 */
using BelviDor.Accounts.Shared;
using GartaDex.DomainManagement;
using System;
using System.Linq;
using Telrirex.IdentityServer.DomainManagement;
using GartaDex;

namespace Telrirex.IdentityServer.ViewModels
{
    public class UserViewModel
    {
        public UserViewModel()
        {
        }

        public UserViewModel(UserModel user, ServiceAuthenticationType authenticationType)
        {
            // With no login of the requested type, username is null, and FullName is null too if
            // the profile name is blank.
            LoginModel login = user.Logins.FirstOrDefault(l => l.AuthenticationType == authenticationType.ToDataMemberString());
            LoginModel office365Login = user.Logins.FirstOrDefault(l => l.AuthenticationType == ServiceAuthenticationType.Office365.ToDataMemberString());

            string username = login?.Username;

            Uuid = user.Uuid;
            FullName = !string.IsNullOrWhiteSpace(user.Profile.FullName) ? user.Profile.FullName : username;
            EmailAddress = user.Profile.EmailAddress;
            Username = username;
            IsAdmin = user.IsAdmin;
            Office365EmailAddress = office365Login?.Username;
        }

        public UserViewModel(DomainIdentity user, ServiceAuthenticationType authenticationType)
        {
            string username = authenticationType == ServiceAuthenticationType.Office365 ? user.O365EmailAddress : string.Format(@"{0}\{1}", user.Domain, user.Name);

            FullName = !string.IsNullOrWhiteSpace(user.FullName) ? user.FullName : username;
            EmailAddress = user.EmailAddress;
            Username = username;
            IsAdmin = false;
            Office365EmailAddress = user.O365EmailAddress;
        }

        public Guid Uuid { get; set; }

        public string FullName { get; set; }

        public string EmailAddress { get; set; }

        public string Username { get; set; }

        public bool IsAdmin { get; set; }

        public string Office365EmailAddress { get; set; }

        public string Password { get; set; }
    }
}
