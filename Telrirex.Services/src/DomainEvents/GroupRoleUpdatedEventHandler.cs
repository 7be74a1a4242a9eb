/*
 * Applies a group's admin role change to its stored row. It uses a new context per event and saves
 * only when a group with the event's Uuid exists.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainEvents;
using BelviDor.Database.Entities;

namespace Telrirex.Services.DomainEvents
{
    internal class GroupRoleUpdatedEventHandler : EventHandler<GroupRoleUpdatedEvent>
    {
        private string ConnectionString { get; }

        public GroupRoleUpdatedEventHandler(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException(nameof(connectionString));

            ConnectionString = connectionString;
        }

        public override void Handle(GroupRoleUpdatedEvent eventToHandle)
        {
            using (var context = new JetServiceEntities(ConnectionString))
            {
                var group = context.GroupEntities
                                   .FirstOrDefault(g => g.Uuid == eventToHandle.GroupUuid);

                if (group != null)
                {
                    // Promotion sets Type to 1 and also grants CanCreateDataSources. Demotion sets
                    // Type to 0 but leaves CanCreateDataSources as it was, so a demoted group
                    // keeps that permission until a permissions event changes it.
                    if (eventToHandle.IsAdmin)
                    {
                        group.Type = 1;
                        group.CanCreateDataSources = true;
                    }
                    else
                    {
                        group.Type = 0;
                    }
                    context.SaveChanges();
                }
            }
        }
    }
}
