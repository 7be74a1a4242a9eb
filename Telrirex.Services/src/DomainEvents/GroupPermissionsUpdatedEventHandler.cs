/*
 * Copies a group's data-source creation permission from the event onto the stored group with the
 * same Uuid, opening a fresh context for each event.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainEvents;
using BelviDor.Database.Entities;

namespace Telrirex.Services.DomainEvents
{
    internal class GroupPermissionsUpdatedEventHandler : EventHandler<GroupPermissionsUpdatedEvent>
    {
        private string ConnectionString { get; }

        public GroupPermissionsUpdatedEventHandler(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException(nameof(connectionString));

            ConnectionString = connectionString;
        }

        public override void Handle(GroupPermissionsUpdatedEvent eventToHandle)
        {
            if (eventToHandle == null)
                throw new ArgumentNullException(nameof(eventToHandle));

            using (var context = new JetServiceEntities(ConnectionString))
            {
                var group = context.GroupEntities
                                   .FirstOrDefault(g => g.Uuid == eventToHandle.GroupUuid);

                // When no group has this Uuid, the event is ignored and nothing is saved. Unlike
                // the batch handlers, exceptions from the query or save reach the caller.
                if (group != null)
                {
                    group.CanCreateDataSources = eventToHandle.CanCreateDataSources;
                    context.SaveChanges();
                }
            }
        }
    }
}
