/*
 * Applies a batch of provisioned accounts to the local user table. Inside one context it loads
 * every stored user keyed by Uuid, updates the rows that match in place, adds a new row for each
 * unknown account, and commits everything with a single SaveChanges. A null event still throws.
 * Any exception raised while reading or saving is caught and dropped, so a failed batch leaves no
 * changes and reports nothing to the caller.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainEvents;
using BelviDor.Database.Entities;

namespace Telrirex.Services.DomainEvents
{
    internal class AccountsProvisionedEventHandler : EventHandler<AccountsProvisionedEvent>
    {
        private string ConnectionString { get; }

        public AccountsProvisionedEventHandler(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException(nameof(connectionString));

            ConnectionString = connectionString;
        }

        public override void Handle(AccountsProvisionedEvent eventToHandle)
        {
            if (eventToHandle == null)
                throw new ArgumentNullException(nameof(eventToHandle));

            try
            {
                using (var context = new JetServiceEntities(ConnectionString))
                {
                    // The whole table is read into memory. If two stored users share a Uuid,
                    // ToDictionary throws and the catch below ends the batch with nothing saved.
                    var localUsers = context.UserEntities.ToDictionary(u => u.Uuid);

                    foreach (var account in eventToHandle.Accounts)
                    {
                        if (localUsers.TryGetValue(account.Uuid, out var localUser))
                        {
                            // Existing rows keep their Name, Domain and O365EmailAddress; only
                            // these five fields are refreshed.
                            localUser.IsGroupUser = account.IsGroupUser;
                            localUser.Type = account.IsAdmin ? 1 : 0;
                            localUser.FullName = account.FullName;
                            localUser.EmailAddress = account.EmailAddress;
                            localUser.CanCreateDataSources = account.CanCreateDataSources;
                        }
                        else
                        {
                            var user = new UserEntity()
                            {
                                Uuid = account.Uuid,
                                Name = account.Name,
                                Domain = account.Domain,
                                IsGroupUser = account.IsGroupUser,
                                Type = account.IsAdmin ? 1 : 0,
                                CanCreateDataSources = account.CanCreateDataSources,
                                FullName = account.FullName,
                                EmailAddress = account.EmailAddress,
                                O365EmailAddress = account.O365EmailAddress,
                            };

                            context.UserEntities.Add(user);
                        }
                    }

                    context.SaveChanges();
                }
            }
            catch
            {
                // Sigh. It is what it is...
            }
        }
    }
}
