/*
 * Removes the stored groups whose Uuids are listed in the event. It loads all groups once into a
 * dictionary and commits every removal in one SaveChanges.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainEvents;
using BelviDor.Database.Entities;

namespace Telrirex.Services.DomainEvents
{
    internal class GroupsDeletedEventHandler : EventHandler<GroupsDeletedEvent>
    {
        private string ConnectionString { get; }

        public GroupsDeletedEventHandler(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException(nameof(connectionString));

            ConnectionString = connectionString;
        }

        public override void Handle(GroupsDeletedEvent eventToHandle)
        {
            if (eventToHandle == null)
                throw new ArgumentNullException(nameof(eventToHandle));

            try
            {
                using (var context = new JetServiceEntities(ConnectionString))
                {
                    var localGroups = context.GroupEntities.ToDictionary(g => g.Uuid);

                    foreach (var uuid in eventToHandle.GroupUuids)
                    {
                        // Uuids with no stored group are skipped, so unknown or already deleted
                        // groups are not an error.
                        if (localGroups.TryGetValue(uuid, out var localGroup))
                        {
                            context.GroupEntities.Remove(localGroup);
                        }
                    }

                    // Any exception here or in the lookup above is swallowed by the catch, so a
                    // failed save drops the whole batch silently.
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
