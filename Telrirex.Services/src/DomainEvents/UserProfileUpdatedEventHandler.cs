/*
 * Refreshes a stored user's full name and email address from a profile update event, matching the
 * user by Uuid with a new context per event.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainEvents;
using BelviDor.Database.Entities;

namespace Telrirex.Services.DomainEvents
{
    internal class UserProfileUpdatedEventHandler : EventHandler<UserProfileUpdatedEvent>
    {
        private string ConnectionString { get; }

        public UserProfileUpdatedEventHandler(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException(nameof(connectionString));

            ConnectionString = connectionString;
        }

        public override void Handle(UserProfileUpdatedEvent eventToHandle)
        {
            if (eventToHandle == null)
                throw new ArgumentNullException(nameof(eventToHandle));

            using (var context = new JetServiceEntities(ConnectionString))
            {
                var user = context.UserEntities
                                  .FirstOrDefault(u => u.Uuid == eventToHandle.UserUuid);

                // An unknown UserUuid is ignored without saving. Other columns such as Name,
                // Domain and O365EmailAddress stay as they are.
                if (user != null)
                {
                    user.FullName = eventToHandle.FullName;
                    user.EmailAddress = eventToHandle.Email;

                    context.SaveChanges();
                }
            }
        }
    }
}
