/*
 * Applies a user's admin role change to the stored user with the same Uuid, saving only when such
 * a user exists.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainEvents;
using BelviDor.Database.Entities;

namespace Telrirex.Services.DomainEvents
{
    internal class UserRoleUpdatedEventHandler : EventHandler<UserRoleUpdatedEvent>
    {
        private string ConnectionString { get; }

        public UserRoleUpdatedEventHandler(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException(nameof(connectionString));

            ConnectionString = connectionString;
        }

        public override void Handle(UserRoleUpdatedEvent eventToHandle)
        {
            if (eventToHandle == null)
                throw new ArgumentNullException(nameof(eventToHandle));

            using (var context = new JetServiceEntities(ConnectionString))
            {
                var user = context.UserEntities
                                  .FirstOrDefault(u => u.Uuid == eventToHandle.UserUuid);

                if (user != null)
                {
                    // Promotion sets Type to 1 and grants CanCreateDataSources. Demotion sets Type
                    // to 0 but keeps whatever CanCreateDataSources value the user had, so a
                    // separate permissions event is needed to revoke it.
                    if (eventToHandle.IsAdmin)
                    {
                        user.Type = 1;
                        user.CanCreateDataSources = true;
                    }
                    else
                    {
                        user.Type = 0;
                    }
                    context.SaveChanges();
                }
            }
        }
    }
}
