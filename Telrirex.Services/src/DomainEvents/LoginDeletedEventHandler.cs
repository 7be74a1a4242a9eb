/*
 * Clears a user's stored O365 email address when one of that user's logins is deleted, using a new
 * context per event.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainEvents;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Database.Entities;

namespace Telrirex.Services.DomainEvents
{
    internal class LoginDeletedEventHandler : EventHandler<LoginDeletedEvent>
    {
        private string ConnectionString { get; }

        public LoginDeletedEventHandler(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException(nameof(connectionString));

            ConnectionString = connectionString;
        }

        public override void Handle(LoginDeletedEvent eventToHandle)
        {
            using (var context = new JetServiceEntities(ConnectionString))
            {
                var user = context.UserEntities
                                  .FirstOrDefault(u => u.Uuid == eventToHandle.UserUuid);

                // Only Azure Active Directory logins affect the row. For any other login type, or
                // an unknown UserUuid, nothing is changed or saved.
                if (user != null && eventToHandle.LoginType == AuthenticationType.AzureActiveDirectory)
                {
                    user.O365EmailAddress = null;
                    context.SaveChanges();
                }
            }
        }
    }
}
