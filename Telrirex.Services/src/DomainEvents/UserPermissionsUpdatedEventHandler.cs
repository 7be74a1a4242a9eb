/*
 * Copies a user's data-source creation permission from the event onto the stored user with the
 * same Uuid, opening a new context per event.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainEvents;
using BelviDor.Database.Entities;

namespace Telrirex.Services.DomainEvents
{
    internal class UserPermissionsUpdatedEventHandler : EventHandler<UserPermissionsUpdatedEvent>
    {
        private string ConnectionString { get; }

        public UserPermissionsUpdatedEventHandler(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException(nameof(connectionString));

            ConnectionString = connectionString;
        }

        public override void Handle(UserPermissionsUpdatedEvent eventToHandle)
        {
            if (eventToHandle == null)
                throw new ArgumentNullException(nameof(eventToHandle));

            using (var context = new JetServiceEntities(ConnectionString))
            {
                var user = context.UserEntities
                                  .FirstOrDefault(u => u.Uuid == eventToHandle.UserUuid);

                // An unknown UserUuid leaves the database untouched. Exceptions from the query or
                // save are not caught here and reach the caller.
                if (user != null)
                {
                    user.CanCreateDataSources = eventToHandle.CanCreateDataSources;
                    context.SaveChanges();
                }
            }
        }
    }
}
