/*
 * Inserts one new stored group per provisioned group in the event, splitting each incoming name
 * into domain and name parts and committing all inserts together. No lookup is made for existing
 * Uuids, so every group in the event becomes an added row. Admin groups get Type 1 and may create
 * data sources; others get Type 0 and may not. Errors during the loop or save are caught and
 * dropped, so one bad group keeps the entire batch from being saved.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainEvents;
using BelviDor.Database.Entities;

namespace Telrirex.Services.DomainEvents
{
    internal class GroupsProvisionedEventHandler : EventHandler<GroupsProvisionedEvent>
    {
        private string ConnectionString { get; }

        public GroupsProvisionedEventHandler(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException(nameof(connectionString));

            ConnectionString = connectionString;
        }

        public override void Handle(GroupsProvisionedEvent eventToHandle)
        {
            if (eventToHandle == null)
                throw new ArgumentNullException(nameof(eventToHandle));

            try
            {
                using (var context = new JetServiceEntities(ConnectionString))
                {
                    foreach (var group in eventToHandle.Groups)
                    {
                        GetGroupNameDomain(group.Name, out var name, out var domain);
                        var localGroup = new GroupEntity()
                        {
                            Uuid = group.Uuid,
                            Name = name,
                            Type = group.IsAdmin ? 1 : 0,
                            CanCreateDataSources = group.IsAdmin,
                            Domain = domain
                        };
                        context.GroupEntities.Add(localGroup);
                    }

                    context.SaveChanges();
                }
            }
            catch
            {
                // Sigh. It is what it is...
            }
        }

        private void GetGroupNameDomain(string groupName, out string name, out string domain)
        {
            if (groupName.Contains("\\"))
            {
                var splitGroupName = groupName.Split('\\');
                // Example: "CORP\\Sales" gives domain "CORP" and name "Sales". In "A\\B\\C" the
                // third part is dropped. A name without a backslash is kept whole with a null
                // domain.
                name = splitGroupName[1];
                domain = splitGroupName[0];
            }
            else
            {
                name = groupName;
                domain = null;
            }
        }
    }
}
