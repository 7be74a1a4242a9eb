/*
 * Checks one source object against a matching database row, queuing each difference as a message
 * paired with the action that fixes it. Subclasses add entries from their constructors, and
 * IsValid holds while the queue is empty. Print logs the queue, asks for a y/N answer, runs every
 * fix through Resolve, then clears the queue and calls itself. On that second call the queue is
 * empty, so it logs ValidMessage.
 */
using GartaDex;
using BelviDor.Database.Entities;
using System;
using System.Collections.Generic;

namespace Telrirex.Services.Management.DatabaseAudit
{
	public abstract class AuditBase<TTruth, TTarget> : IAudit where TTruth : class where TTarget : class
	{
		protected JetServiceEntities Entities { get; }

		/// <summary>
		/// Message and fix pairs, run by Resolve in the order they were added.
		/// </summary>
		protected IList<(string, Action)> TaskList { get; }

		protected TTruth Truth { get; }

		protected TTarget Target { get; }

		protected AuditBase(TTruth truth, JetServiceEntities entities)
		{
			Entities = entities ?? throw new ArgumentNullException(nameof(entities));

			Truth = truth;
			TaskList = new List<(string, Action)>();
			// The row is missing, so adding it is queued as a fix rather than run from the base
			// constructor, where subclass fields are not initialised yet.
			AddRecord(typeof(TTruth).Name + " has no matching database entry", AddNewEntry);
		}

		protected AuditBase(TTruth truth, TTarget target)
		{
			Truth = truth;
			Target = target;
			TaskList = new List<(string, Action)>();
		}

		public bool IsValid => TaskList.Count == 0;

		protected abstract string ValidMessage { get; }

		protected abstract void AddNewEntry();

		public void Print(Action<string> log)
		{
			if (log == null)
			{
				throw new ArgumentNullException(nameof(log));
			}

			if (TaskList.Count == 0)
			{
				log(ValidMessage);
			}
			else
			{
				log(typeof(TTruth).Name + " is invalid:");
				foreach (var (message, _) in TaskList)
				{
					log("\t" + message);
				}

				log("Fix this problem?");
				// When this returns false, Print returns and no fix is run.
				if (!"yN".TryWaitForPowershellInput(log))
				{
					return;
				}

				Resolve();
				log("Problem resolved, auditing again");
				TaskList.Clear();
				Print(log);
			}
		}

		public void Resolve()
		{
			foreach (var (_, task) in TaskList)
			{
				task();
			}
		}

		protected void AddRecord(string message, Action task)
		{
			TaskList.Add((message, task));
		}
	}
}
