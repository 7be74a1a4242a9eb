/*
 * Compares a group with its database row, queuing fixes for UUID, name and domain, or queues an
 * insert when no row was found. Names of the form "domain\name" are split, so the row stores the
 * two parts separately.
 */
using GartaDex;
using BelviDor.Database.Entities;

namespace Telrirex.Services.Management.DatabaseAudit
{
	using SmBelviDorGroup = BelviDor.Accounts.Core.DomainModels.Group;
	
	public class GroupAudit : AuditBase<SmBelviDorGroup, GroupEntity>
	{
		public GroupAudit(SmBelviDorGroup group, JetServiceEntities entities) : base(group, entities)
		{
		}

		public GroupAudit(SmBelviDorGroup group, GroupEntity groupEntity) : base(group, groupEntity)
		{
			var groupArguments = Truth.Name.Split('\\');
			// "DOM\Admins" gives "Admins"; a name with no backslash is used whole.
			var name = groupArguments.Length > 1 ? groupArguments[1] : Truth.Name;
			if (Truth.Uuid != Target.Uuid)
			{
				AddRecord("Uuid not equal", () => { Target.Uuid = Truth.Uuid; });
			}

			// Plain != is an ordinal, case-sensitive string comparison.
			if (name != Target.Name)
			{
				AddRecord("Name not equal", () => { Target.Name = name; });
			}

			// Only checked when the group name carries a domain part.
			if (groupArguments.Length > 1 && !groupArguments[0].IsEquivalentTo(Target.Domain))
			{
				AddRecord("Domain not equal", () => { Target.Domain = groupArguments[0]; });
			}
		}

		protected override string ValidMessage => $"Group valid for UUID: {Truth.Uuid}";

		protected override void AddNewEntry()
		{
			var groupArguments = Truth.Name.Split('\\');
			var entry = new GroupEntity
			{
				Name = Truth.Name,
				Uuid = Truth.Uuid
			};
			// Without a backslash the full name is kept and Domain is left unset.
			if (groupArguments.Length > 1)
			{
				entry.Domain = groupArguments[0];
				entry.Name = groupArguments[1];
			}
			Entities.GroupEntities.Add(entry);
		}
	}
}
