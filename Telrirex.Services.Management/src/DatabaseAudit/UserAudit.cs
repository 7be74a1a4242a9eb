/*
 * Compares a user model with its database row, or queues creating a row when none was found. Each
 * private Audit method checks one field and queues a fix on a mismatch. Lambdas read Truth when
 * run, so fixes copy its values at that time. The first Active Directory login supplies domain and
 * name, the first Azure Active Directory login the O365 address. AddNewEntry builds a new row with
 * the same field mappings the checks use.
 */
using System.Linq;
using GartaDex;
using BelviDor.Database.Entities;

namespace Telrirex.Services.Management.DatabaseAudit
{
	using SmBelviDorUser = BelviDor.Accounts.Core.DomainModels.User;

	public class UserAudit : AuditBase<SmBelviDorUser, UserEntity>
	{
		public UserAudit(SmBelviDorUser user, JetServiceEntities entities) : base(user, entities)
		{
		}

		public UserAudit(SmBelviDorUser user, UserEntity userEntity) : base(user, userEntity)
		{
			// This call order sets the order in which differences are printed and fixes are
			// applied.
			AuditIsAdmin();
			AuditCanCreateDataSources();
			AuditIsGroupUser();
			AuditFullName();
			AuditEmailAddress();
			AuditUuid();
			AuditADCredentials();
			AuditAADCredentials();
		}

		protected override string ValidMessage => $"User valid for UUID: {Truth.Uuid}";

		protected override void AddNewEntry()
		{
			var entry = new UserEntity
			{
				Type = Truth.IsAdmin ? 1 : 0,
				CanCreateDataSources = Truth.CanCreateDataSources,
				IsGroupUser = Truth.IsGroupUser,
				FullName = Truth.Profile.FullName,
				EmailAddress = Truth.Profile.EmailAddress,
				Uuid = Truth.Uuid
			};

			if (TryGetADCredentials(out var domain, out var username))
			{
				entry.Domain = domain;
				entry.Name = username;
			}

			if (TryGetAADCredentials(out username))
			{
				entry.O365EmailAddress = username;
			}

			Entities.UserEntities.Add(entry);
		}

		private void AuditIsAdmin()
		{
			// Only Type 1 counts as admin: a non-admin user with Type 2 passes, since false equals
			// (2 == 1).
			if (Truth.IsAdmin != (Target.Type == 1))
			{
				AddRecord("IsAdmin not equal", () => { Target.Type = Truth.IsAdmin ? 1 : 0; });
			}
		}

		private void AuditCanCreateDataSources()
		{
			if (Truth.CanCreateDataSources != Target.CanCreateDataSources)
			{
				AddRecord("CanCreateDataSources not equal", () => { Target.CanCreateDataSources = Truth.CanCreateDataSources; });
			}
		}

		private void AuditIsGroupUser()
		{
			if (Truth.IsGroupUser != Target.IsGroupUser)
			{
				AddRecord("IsGroupUser not equal", () => { Target.IsGroupUser = Truth.IsGroupUser; });
			}
		}

		private void AuditFullName()
		{
			if (!Truth.Profile.FullName.IsEquivalentTo(Target.FullName))
			{
				AddRecord("FullName not equal", () => { Target.FullName = Truth.Profile.FullName; });
			}
		}

		private void AuditEmailAddress()
		{
			if (!Truth.Profile.EmailAddress.IsEquivalentTo(Target.EmailAddress))
			{
				AddRecord("EmailAddress not equal", () => { Target.EmailAddress = Truth.Profile.EmailAddress; });
			}
		}

		private void AuditUuid()
		{
			if (Truth.Uuid != Target.Uuid)
			{
				AddRecord("UUID not equal", () => { Target.Uuid = Truth.Uuid; });
			}
		}

		private void AuditADCredentials()
		{
			// Without an Active Directory login, Domain and Name on the row are not checked at
			// all.
			if (TryGetADCredentials(out var domain, out var username))
			{
				if (!domain.IsEquivalentTo(Target.Domain))
				{
					AddRecord("Domain not equal", () => { Target.Domain = domain; });
				}

				if (!username.IsEquivalentTo(Target.Name))
				{
					AddRecord("Name not equal", () => { Target.Name = username; });
				}
			}
		}

		private void AuditAADCredentials()
		{
			if (TryGetAADCredentials(out var username))
			{
				if (!username.IsEquivalentTo(Target.O365EmailAddress))
				{
					AddRecord("O365UPN not equal", () => { Target.O365EmailAddress = username; });
				}
			}
		}

		private bool TryGetADCredentials(out string domain, out string username)
		{
			domain = null;
			username = null;
			// Only the first Active Directory login is used when several exist.
			var adLogin = Truth.LoginCollection.FirstOrDefault(l => l.AuthenticationType == BelviDor.Accounts.Core.DomainModels.AuthenticationType.ActiveDirectory);
			if (adLogin != null)
			{
				var arguments = adLogin.UserName.Split('\\');
				domain = arguments[0];
				username = arguments[1];
				return true;
			}

			return false;
		}

		private bool TryGetAADCredentials(out string username)
		{
			username = null;
			// The Azure login's full user name is taken unchanged as the O365 address.
			var adLogin = Truth.LoginCollection.FirstOrDefault(l => l.AuthenticationType == BelviDor.Accounts.Core.DomainModels.AuthenticationType.AzureActiveDirectory);
			if (adLogin != null)
			{
				username = adLogin.UserName;
				return true;
			}
			return false;
		}
	}
}
