/*
 * Finds the database row for a user or group and builds the matching audit. It tries the UUID
 * first, then logins for users or the name for groups. When a row is found, the audit compares
 * fields against it. Otherwise the audit gets the entity context and queues an insert.
 */
using BelviDor.Database.Entities;
using System;
using System.Linq;

namespace Telrirex.Services.Management.DatabaseAudit
{
	using SmBelviDorUser = BelviDor.Accounts.Core.DomainModels.User;
	using SmBelviDorGroup = BelviDor.Accounts.Core.DomainModels.Group;
	
	public class Auditor
	{
		private JetServiceEntities Entities { get; }	
		
		public Auditor(JetServiceEntities entities)
		{
			Entities = entities ?? throw new ArgumentNullException(nameof(entities));
		}

		public UserAudit Audit(SmBelviDorUser user)
		{
			if (user == null)
			{
				throw new ArgumentNullException(nameof(user));
			}

			// The || short-circuits: when the UUID lookup succeeds, the logins are never searched,
			// and the same userEntity variable carries the result of whichever lookup ran.
			return TryFindUserByUUID(user.Uuid, out var userEntity) || TryFindUserByLogins(user.LoginCollection, out userEntity) ? new UserAudit(user, userEntity) : new UserAudit(user, Entities);
		}

		public GroupAudit Audit(SmBelviDorGroup group)
		{
			if (group == null)
			{
				throw new ArgumentNullException(nameof(group));
			}

			return TryFindGroupByUUID(group.Uuid, out var groupEntity) || TryFindGroupByName(group.Name, out groupEntity) ? new GroupAudit(group, groupEntity) : new GroupAudit(group, Entities);
		}

		private bool TryFindUserByUUID(Guid uuid, out UserEntity userEntity)
		{
			userEntity = Entities.UserEntities.FirstOrDefault(u => u.Uuid == uuid);
			return userEntity != null;
		}

		private bool TryFindUserByLogins(System.Collections.Generic.IEnumerable<BelviDor.Accounts.Core.DomainModels.Login> logins, out UserEntity userEntity)
		{
			userEntity = null;
			// Returns on the first login that matches a row, so later logins are ignored; an empty
			// collection yields false with a null entity.
			foreach (var login in logins)
			{
				if (TryFindUserByLogin(login, out userEntity))
				{
					return true;
				}
			}
			return false;
		}

		private bool TryFindUserByLogin(BelviDor.Accounts.Core.DomainModels.Login login, out UserEntity userEntity)
		{
			// Active Directory logins hold "domain\name", so "DOM\User" becomes domain "dom" and
			// name "user", matched case-insensitively against rows whose Domain and Name are both
			// set.
			if (login.AuthenticationType == BelviDor.Accounts.Core.DomainModels.AuthenticationType.ActiveDirectory)
			{
				var userArguments = login.UserName.Split('\\');
				var domain = userArguments[0].ToLower();
				var name = userArguments[1].ToLower();
				userEntity = Entities.UserEntities.FirstOrDefault(u => u.Domain != null && u.Domain.ToLower() == domain && u.Name != null && u.Name.ToLower() == name);
			}
			else
			{
				// Both the stored address and the login name are lowercased, so case is ignored.
				var emailAddress = login.UserName?.ToLower();
				userEntity = Entities.UserEntities.FirstOrDefault(u => u.O365EmailAddress != null && u.O365EmailAddress.ToLower() == emailAddress);
			}
			return userEntity != null;
		}

		private bool TryFindGroupByUUID(Guid uuid, out GroupEntity groupEntity)
		{
			groupEntity = Entities.GroupEntities.FirstOrDefault(g => g.Uuid == uuid);

			return groupEntity != null;
		}

		private bool TryFindGroupByName(string name, out GroupEntity groupEntity)
		{
			// A plain name such as "Admins" is matched on Name alone, while "DOM\Admins" must
			// match both Domain "DOM" and Name "Admins", ignoring case.
			var groupArguments = name.Split('\\');
			if (groupArguments.Length == 1)
			{
				groupEntity = Entities.GroupEntities.FirstOrDefault(g => g.Name.ToLower() == name.ToLower());
			}
			else
			{
				var domain = groupArguments[0];
				name = groupArguments[1];
				groupEntity = Entities.GroupEntities.FirstOrDefault(g => g.Domain.ToLower() == domain.ToLower() && g.Name.ToLower() == name.ToLower());
			}

			return groupEntity != null;
		}
	}
}
