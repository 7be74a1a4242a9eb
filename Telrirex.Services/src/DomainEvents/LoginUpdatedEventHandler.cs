/*
 * Updates a stored user from a changed login. An Azure Active Directory login name becomes the
 * O365 email address. Other login names are expected in domain-backslash-name form and update
 * Domain and Name. The context is opened per event and saved only when the user exists and one
 * branch applied.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainEvents;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Database.Entities;

namespace Telrirex.Services.DomainEvents
{
    internal class LoginUpdatedEventHandler : EventHandler<LoginUpdatedEvent>
    {
        private string ConnectionString { get; }

        public LoginUpdatedEventHandler(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException(nameof(connectionString));

            ConnectionString = connectionString;
        }

        public override void Handle(LoginUpdatedEvent eventToHandle)
        {
            if (eventToHandle == null)
                throw new ArgumentNullException(nameof(eventToHandle));

            using (var context = new JetServiceEntities(ConnectionString))
            {
                var user = context.UserEntities
                                  .FirstOrDefault(u => u.Uuid == eventToHandle.UserUuid);

                if (user != null)
                {
                    if (eventToHandle.AuthenticationType == AuthenticationType.AzureActiveDirectory)
                    {
                        // The Azure login's UserName is stored unchanged, and Domain and Name are
                        // left as they were.
                        user.O365EmailAddress = eventToHandle.UserName;
                    }
                    else if (eventToHandle.UserName.Contains('\\'))
                    {
                        // Example: "CORP\\jdoe" sets Domain "CORP" and Name "jdoe"; any part after
                        // a second backslash is dropped.
                        var split = eventToHandle.UserName.Split('\\');
                        user.Domain = split[0];
                        user.Name = split[1];
                    }
                    else
                    {
                        // Don't know when this will happen, but we can't make this update if we don't know the name (we should always know the name tbh)
                        return;
                    }

                    context.SaveChanges();
                }
            }
        }
    }
}
