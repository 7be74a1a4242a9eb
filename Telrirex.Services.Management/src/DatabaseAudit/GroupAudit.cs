/*
 * Checks a source group against its stored group row field by field: UUID, admin flag, name and
 * domain, and the data-source permission. Each difference adds a record whose fix copies the
 * source value onto the row. When no row exists, the fix builds a new row from the same fields.
 */
namespace Telrirex.Services.Management.DatabaseAudit
{
	using BelviDor.Accounts.Core.DomainModels;
	using BelviDor.Database.Entities;
	using GartaDex;

	public class GroupAudit : AuditBase<Group, GroupEntity>
	{
		public GroupAudit(Group group, JetServiceEntities entities)
			: base(group, entities)
		{
		}

		public GroupAudit(Group group, GroupEntity groupEntity)
			: base(group, groupEntity)
		{
			// These checks run in the constructor, so the record list is complete as soon as the
			// audit object exists.
			this.AuditUuid();
			this.AuditIsAdmin();
			this.AuditName();
			this.AuditCanCreateDataSources();
		}

		protected override string ValidMessage => $"Group valid for UUID: {this.Truth.Uuid}";

		protected override void AddNewEntry()
		{
			this.GetGroupNameDomain(out var name, out var domain);

			// An admin group is stored as Type 1 and any other group as Type 0; AuditIsAdmin reads
			// Type back the same way.
			var entity = new GroupEntity {
				Uuid = this.Truth.Uuid,
				Name = name,
				Domain = domain,
				Type = this.Truth.IsAdmin ? 1 : 0,
				CanCreateDataSources = this.Truth.CanCreateDataSources
			};

			this.Entities.GroupEntities.Add(entity);
		}

		private void AuditUuid()
		{
			if (this.Truth.Uuid != this.Target.Uuid) {
				this.AddRecord($"UUID not equal", () => this.Target.Uuid = this.Truth.Uuid);
			}
		}

		private void AuditIsAdmin()
		{
			// Any Type other than 1 counts as non-admin here.
			if (this.Truth.IsAdmin != (this.Target.Type == 1)) {
				this.AddRecord($"IsAdmin not equal", () => this.Target.Type = this.Truth.IsAdmin ? 1 : 0);
			}
		}

		private void AuditName()
		{
			// The fixes capture the name and domain split at audit time, not at resolve time.
			this.GetGroupNameDomain(out var name, out var domain);

			if (!domain.IsEquivalentTo(this.Target.Domain)) {
				this.AddRecord($"Domain not equal", () => this.Target.Domain = domain);
			}

			if (!name.IsEquivalentTo(this.Target.Name)) {
				this.AddRecord($"Name not equal", () => this.Target.Name = name);
			}
		}

		private void AuditCanCreateDataSources()
		{
			if (this.Truth.CanCreateDataSources != this.Target.CanCreateDataSources) {
				this.AddRecord($"CanCreateDataSources not equal", () => this.Target.CanCreateDataSources = this.Truth.CanCreateDataSources);
			}
		}

		private void GetGroupNameDomain(out string name, out string domain)
		{
			// A name such as "CORP\Admins" gives domain "CORP" and name "Admins". With "A\B\C",
			// only "A" and "B" are used.
			if (this.Truth.Name.Contains(@"\")) {
				var splitted = this.Truth.Name.Split('\\');
				name = splitted[1];
				domain = splitted[0];

				return;
			}

			// A name without a backslash has no domain, so a null domain is compared against the
			// row.
			name = this.Truth.Name;
			domain = null;
		}
	}
}
