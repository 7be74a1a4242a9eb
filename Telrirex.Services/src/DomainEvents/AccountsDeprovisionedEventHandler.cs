/*
 * Handles an accounts-deprovisioned event by turning each matching user into a group user of type
 * 0 and stripping their permissions, shared reports, dashboard locks and budget links. UUIDs with
 * no matching user are skipped.
 */
using System;
using System.Linq;
using GartaDex;
using BelviDor.Database.Entities;
using BelviDor.Accounts.Core.DomainEvents;
using Telrirex.Services.Shared.Models.Budgeting;

namespace Telrirex.Services.DomainEvents {
	internal class AccountsDeprovisionedEventHandler : EventHandler<AccountsDeprovisionedEvent> {
		private string ConnectionString { get; }

		/// <summary>
		/// A null or empty connection string throws here.
		/// </summary>
		public AccountsDeprovisionedEventHandler(string connectionString) {
			if (string.IsNullOrEmpty(connectionString)) {
				throw new ArgumentNullException(nameof(connectionString));
			}

			this.ConnectionString = connectionString;
		}

		public override void Handle(AccountsDeprovisionedEvent eventToHandle) {
			using (TelrirexServiceEntities entities = new TelrirexServiceEntities(this.ConnectionString)) {

				foreach (Guid uuid in eventToHandle.AccountUuids) {

					UserEntity user = entities.UserEntities.FirstOrDefault(u => u.Uuid == uuid);
					if (user != null) {
						user.IsGroupUser = true;
						user.Type = 0;

						user.UserWebPermissions.Clear();
						user.SharedReports.Clear();
						// Dashboards stay; only their lock is released.
						user.LockedDashboards.ForEach(dashboard => dashboard.LockingUserId = null);
						user.Budgets.Clear();
						user.UserBudgets.Clear();
						user.BudgetComments.Clear();
						// Locked assignments become Inactive before the Clear below.
						user.ApprovalAssignments.Where(a => a.Status == (short)BudgetAssignmentStatus.Locked).ForEach(a => a.Status = (short)BudgetAssignmentStatus.Inactive);
						user.ApprovalAssignments.Clear();
						user.ContributingAssignments.Clear();
					}
				}
				// One save after the loop commits every user's changes together.
				entities.SaveChanges();
			}
		}
	}
}
