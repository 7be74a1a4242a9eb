/*
 * Compares one source record (the truth) with its stored database row (the target) and keeps a
 * list of mismatch records, each pairing a message with a deferred fix. Subclasses call AddRecord
 * from their constructors. Print and IsValid report the list, and Resolve later runs every stored
 * fix. When no row exists, the entities constructor records a single "not found" entry whose fix
 * calls AddNewEntry.
 */
namespace Telrirex.Services.Management.DatabaseAudit
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using BelviDor.Database.Entities;

	public abstract class AuditBase<TTruth, TTarget> : IAudit
		where TTruth : class
		where TTarget : class
	{
		private List<AuditRecord> Records { get; } = new List<AuditRecord>();

		/// <summary>
		/// True only for instances built with the target constructor, since the other constructor
		/// rejects null entities.
		/// </summary>
		public bool Recordfound => this.Entities == null;

		protected abstract string ValidMessage { get; }

		protected JetServiceEntities Entities { get; }

		protected TTruth Truth { get; }

		protected TTarget Target { get; }

		/// <summary>
		/// Target stays null here. The record's fix is stored, not run, so AddNewEntry executes
		/// only when Resolve is called.
		/// </summary>
		protected AuditBase(TTruth truth, JetServiceEntities entities)
		{
			this.Truth = truth ?? throw new ArgumentNullException(nameof(truth));
			this.Entities = entities ?? throw new ArgumentNullException(nameof(entities));
			this.AddRecord($"{typeof(TTruth)} not found", this.AddNewEntry);
		}

		protected AuditBase(TTruth truth, TTarget target)
		{
			this.Truth = truth ?? throw new ArgumentNullException(nameof(truth));
			this.Target = target ?? throw new ArgumentNullException(nameof(target));
		}

		/// <summary>
		/// Valid means no mismatch was recorded.
		/// </summary>
		public bool IsValid => !this.Records.Any();

		public void Print(Action<string> log)
		{
			if (log == null) {
				throw new ArgumentNullException(nameof(log));
			}

			// A valid audit logs only ValidMessage; otherwise each record's message is logged in
			// the order it was added.
			if (this.IsValid) {
				log(this.ValidMessage);

				return;
			}

			this.Records.ForEach(r => log(r.Message));
		}

		public void Resolve()
		{
			// Runs fixes in insertion order; persisting their changes is left to the caller.
			this.Records.ForEach(r => r.Resolve());
		}

		protected abstract void AddNewEntry();

		protected void AddRecord(string message, Action resolver)
		{
			this.Records.Add(new AuditRecord(message, resolver));
		}

		private class AuditRecord
		{
			public string Message { get; }

			public Action Resolve { get; }

			public AuditRecord(string message, Action resolve)
			{
				this.Message = message;
				this.Resolve = resolve;
			}
		}
	}
}
