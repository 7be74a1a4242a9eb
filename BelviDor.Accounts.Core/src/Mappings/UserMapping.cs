/*
 * Assembles a UserModel from a User through a chained builder. IncludeLogins and IncludeProfile
 * each map related data into private fields and return the same instance. Build then copies
 * whichever parts were prepared, along with the user's identifier and permission flags. Include
 * calls must come before Build, and parts never included stay unset on the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Accounts.Shared;

namespace BelviDor.Accounts.Core.Mappings
{
    internal class UserMapping
    {
        private User User { get; }

        private List<LoginModel> LoginsToInclude { get; set; }

        private ProfileModel ProfileToInclude { get; set; }

        public UserMapping(User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            User = user;
        }

        /// <summary>
        /// The list is recreated on every call, so a second call replaces the earlier logins rather
        /// than adding to them. A null filter keeps every login.
        /// </summary>
        public UserMapping IncludeLogins(Func<Login, bool> filter = null)
        {
            LoginsToInclude = new List<LoginModel>();
            var loginCollection = User.LoginCollection;
            foreach (var login in loginCollection)
            {
                if (filter == null || filter(login))
                {
                    var mapping = new LoginMapping(login);
                    LoginsToInclude.Add(mapping.Build());
                }
            }
            return this;
        }

        public UserMapping IncludeProfile()
        {
            ProfileToInclude = new ProfileMapping(User.Profile).Build();
            return this;
        }

        public UserModel Build()
        {
            var model = new UserModel
            {
                Uuid = User.Uuid
            };

            if (ProfileToInclude != null)
            {
                model.Profile = ProfileToInclude;
            }

            // Logins stay unset both when IncludeLogins was never called and when the filter
            // matched nothing, so callers see null rather than an empty array.
            if (LoginsToInclude?.Any() == true)
            {
                model.Logins = LoginsToInclude.ToArray();
            }

            model.IsAdmin = User.IsAdmin;
            model.CanCreateDataSources = User.CanCreateDataSources;

            return model;
        }
    }
}
