/*
 * Audits every user and group of the default tenant against the service database and can then
 * apply the fixes. The constructor opens two contexts from one connection string: an accounts unit
 * of work as the source and service entities as the target. Audit must run before Resolve, because
 * Resolve works only on the audits that the last Audit call collected.
 */
namespace Telrirex.Services.Management.DatabaseAudit
{
	using System;
	using System.Collections.Generic;
	using System.Data.Entity;
	using System.Linq;
	using BelviDor.Accounts.Core.DomainModels;
	using BelviDor.Accounts.Data;
	using BelviDor.Database;
	using BelviDor.Database.Entities;
	using GartaDex;

	public class AuditManager : IDisposable
	{
		private bool disposedValue;

		private List<IAudit> Audits { get; } = new List<IAudit>();

		private UnitOfWork UnitOfWork { get; }

		private JetServiceEntities Entities { get; }

		private Auditor Auditor { get; }

		public AuditManager(string connectionString)
		{
			if (string.IsNullOrWhiteSpace(connectionString)) {
				throw new ArgumentNullException(nameof(connectionString));
			}

			var finalEntityConnectionString = ServiceDatabaseUtility.CreateEntityConnectionString(connectionString);
			this.UnitOfWork = new UnitOfWork(new AccountsContext(connectionString));
			this.Entities = new JetServiceEntities(finalEntityConnectionString);
			this.Auditor = new Auditor(this.Entities);
		}

		public bool Audit(Action<string> logger = null)
		{
			if (logger == null) {
				// A missing logger becomes a no-op, so Print never gets null.
				logger = _ => { };
			}

			// Clearing drops the audits of an earlier run, so Resolve applies only the latest
			// findings.
			this.Audits.Clear();

			var tenant = this.UnitOfWork.TenantRepository.Find(IdentityConstants.Settings.DefaultTenantUuid);

			this.Audits.AddRange(tenant.UserCollection.Select(u => this.Auditor.Audit(u)));
			this.Audits.AddRange(tenant.GroupCollection.Select(g => this.Auditor.Audit(g)));
			this.Audits.ForEach(a => a.Print(logger));

			// Every audit is printed first, so all mismatches are logged even when the result is
			// false.
			return this.Audits.All(a => a.IsValid);
		}

		public void Resolve()
		{
			this.Audits.ForEach(a => a.Resolve());
			// Fixes only change tracked or added entities, and this single save writes them all in
			// one call.
			this.Entities.SaveChanges();
		}

		protected virtual void Dispose(bool disposing)
		{
			// Repeated Dispose calls are ignored once the flag is set; without a finalizer, only
			// the disposing path releases the two contexts.
			if (!this.disposedValue) {
				if (disposing) {
					this.UnitOfWork.Dispose();
					this.Entities.Dispose();
				}

				this.disposedValue = true;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
		}
	}
}
