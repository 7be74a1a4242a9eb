/*
 * Emails budget form assignment reminders as a Quartz job. BuildJob registers a durable job keyed
 * by the notification id. Execute reads that id back and builds an SMTP mailer from service
 * settings. ExecuteQuartzJob runs ExecuteJob and then records run times and an error status on the
 * notification row. ExecuteJob loads the notification and its budget, filters the budget's
 * assignments by the deadline rules in GetBudgetFormAssignmentNotifications, and sends one message
 * per approver and per eligible contributor using the budget owner's SMTP identity.
 */
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Budgeting;
using BelviDor.Database.Entities;
using Quartz;
using Quartz.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Telrirex.Services.Shared.Models.Email;
using System.Net;

namespace Telrirex.Services.Budgeting
{
	internal class BudgetScheduledNotificationJob : IJob
	{
		/// <summary>
		/// BuildJob stores the notification id under this key as a string, and Execute reads it
		/// back from the same key.
		/// </summary>
		public const string EventIdKey = "BudgetScheduledNotificationId";
		public const string GroupKey = "BudgetScheduledNotificationJob";
		private const string ClassName = "BudgetScheduledNotificationJob";

		public System.Threading.Tasks.Task Execute(IJobExecutionContext context)
		{
			// long.Parse throws if the entry is missing or not numeric, before anything is logged
			// or sent.
			long budgetScheduledNotificationId = long.Parse(context.JobDetail.JobDataMap.GetString(EventIdKey));

			ServiceLogger.LogEnterMethod(ClassName, "Execute", "Task: {0}", budgetScheduledNotificationId);
			SmtpMailer mailer = new SmtpMailer(
				JetServicesSettings.Instance.SmtpServer,
				JetServicesSettings.Instance.SmtpPort,
				JetServicesSettings.Instance.SmtpSendTimeout,
				JetServicesSettings.Instance.SmtpUseSsl);
			// Failures inside ExecuteJob are caught in ExecuteQuartzJob, so the returned task is
			// already completed and never faulted by them.
			ExecuteQuartzJob(budgetScheduledNotificationId, context, mailer);
			return System.Threading.Tasks.Task.CompletedTask;
		}
		public static void ExecuteJob(long budgetScheduledNotification, IMailer mailer)
		{
			if (budgetScheduledNotification < 1L) throw new ArgumentOutOfRangeException("budgetScheduledNotification");
			if (mailer == null) throw new ArgumentNullException("mailer");


			using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
			{ 
				var notification = entities.BudgetScheduledNotifications.Find(budgetScheduledNotification);
				// A missing row throws here; under ExecuteQuartzJob that exception is caught and
				// stored as SmtpFailure.
				if (notification == null) throw new ArgumentNullException("budgetScheduledNotification");
				var budgetNotificationModel = notification.ToModel();
				var budget = entities.BudgetEntities.Find(notification.BudgetId);

				var messages = new List<MessageInfo>();

				var assignments = budget.BudgetForms.SelectMany(a => a.Assignments);


				if (assignments.Any())
				{
					var assignmentsToSend = GetBudgetFormAssignmentNotifications(budgetNotificationModel, assignments);
					if (assignmentsToSend.Count > 0)
					{
						var settings = new SmtpSettings(
							budget.Owner.SmtpFrom,
							budget.Owner.SmtpUsername,
							budget.Owner.SmtpPassword);

						var username = settings.GetDecryptedSmtpUsername();
						var password = settings.GetDecryptedSmtpPassword();

						var fromEmail = budget.Owner.ToEmailAddress();
						// If the owner has no address, the decrypted SmtpFrom value is used as the
						// sender instead.
						if (string.IsNullOrEmpty(fromEmail.Address)) { fromEmail.Address = settings.GetDecryptedSmtpFrom(); } // default to original settings.
						// With no username, messages go out without credentials.
						NetworkCredential credentials = string.IsNullOrEmpty(username) ? null : new NetworkCredential(username, password);
						var assignmentModels = assignmentsToSend.Select(a => a.ToModel(budget.Owner.Id, false));
						messages.AddRange(assignmentModels.Where(a => a.ApproverId > 0).Select(a => CreateMessage(entities, a, budgetNotificationModel, BudgetAssignmentRole.Approver, fromEmail)));
						// A contributor who is also one of the assignment's Owners gets no
						// contributor message.
						messages.AddRange(assignmentModels.Where(a => a.ContributorId > 0 && a.Owners.All(o => o.Id != a.ContributorId)).Select(a => CreateMessage(entities, a, budgetNotificationModel, BudgetAssignmentRole.Contributor, fromEmail)));


						// Messages are sent one at a time, so an exception from Send stops the
						// rest and propagates to the caller.
						messages.ForEach(m => mailer.Send(m, credentials));
					}
				}
			}

		}
		public static IJobDetail BuildJob(BudgetScheduledNotificationModel budgetScheduledNotification)
		{
			if (budgetScheduledNotification == null) throw new ArgumentNullException("budgetScheduledNotification");
			ServiceLogger.AddLogEntry(ClassName, "BuildJob", "Creating schedule job for budget notification job (Budget ID: {0}) (ID: {1}).",
				budgetScheduledNotification.BudgetId, budgetScheduledNotification.Id);
			var builder = JobBuilder.Create<BudgetScheduledNotificationJob>()
				.WithIdentity(budgetScheduledNotification.Id.ToString(), BudgetScheduledNotificationJob.ClassName)
				.UsingJobData(BudgetScheduledNotificationJob.EventIdKey, budgetScheduledNotification.Id.ToString());

			// StoreDurably keeps the job stored in the scheduler even while no trigger points to
			// it.
			builder.StoreDurably();
			return builder.Build();
		}
		
		public static List<BudgetFormAssignment> GetBudgetFormAssignmentNotifications(BudgetScheduledNotificationModel budgetNotification, IEnumerable<BudgetFormAssignment> budgetFormAssignments)
		{
			return GetBudgetFormAssignmentNotifications(budgetNotification, budgetFormAssignments, DateTime.Now);
		}
		/// <summary>
		/// Takes the run time as a parameter so the date rules can be checked against a fixed day;
		/// the overload above passes DateTime.Now. Cancelled and Open assignments are never
		/// selected.
		/// </summary>
		public static List<BudgetFormAssignment> GetBudgetFormAssignmentNotifications(BudgetScheduledNotificationModel budgetNotification, IEnumerable<BudgetFormAssignment> budgetFormAssignments, DateTime runDateTime) 
		{
			if (budgetNotification == null) throw new ArgumentNullException("budgetNotification");
			if (budgetFormAssignments == null) throw new ArgumentNullException("budgetFormAssignments");

			var assignments = budgetFormAssignments.Where(a => a.Status != (int)BudgetAssignmentStatus.Cancelled && a.Status != (int)BudgetAssignmentStatus.Open).ToList();
			var assignmentsToSend = new List<BudgetFormAssignment>();

			assignments.ForEach(assignment =>
			{
				// Counts whole local days past the deadline: negative before it, zero on the day
				// itself, positive after it.
				int daysFromDeadline = (runDateTime.Date - assignment.Deadline.ToLocalTime().Date).Days;
				if (budgetNotification.NotificationType == BudgetNotificationType.AfterDeadline &&
					daysFromDeadline == budgetNotification.NotificationTypeInterval)
				{
					assignmentsToSend.Add(assignment);
				}
				else if (budgetNotification.NotificationType == BudgetNotificationType.Deadline)
				{
					// Repeats apply only after the deadline and after the interval. For example,
					// with an interval of 2 and a frequency of 3, days 2, 5 and 8 match, because
					// 5-2 and 8-2 divide by 3, while days 3, 4 and 6 do not.
					bool hasRepeat = budgetNotification.Repeat && budgetNotification.RepeatFrequency.HasValue;

					if (daysFromDeadline == budgetNotification.NotificationTypeInterval)
					{
						assignmentsToSend.Add(assignment);
					}
					// if we repeat, then we need to see if we have sent one then based on the frequency
					else if (hasRepeat && daysFromDeadline > 0 && daysFromDeadline > budgetNotification.NotificationTypeInterval)
					{ 
						// days from deadline needs to be positive and divisible by the repeat frequency
						if ((daysFromDeadline - budgetNotification.NotificationTypeInterval) % budgetNotification.RepeatFrequency.Value == 0)
						{
							assignmentsToSend.Add(assignment);
						}
					}
				}
			});

			return assignmentsToSend;
		}
		private static void ExecuteQuartzJob(long budgetScheduledNotificationId, IJobExecutionContext context, IMailer mailer)
		{
			ServiceLogger.LogEnterMethod(ClassName, "ExecuteQuartzJob");
			var errorStatus = ScheduledTaskErrorStatus.NoError;
			// Without valid mailer settings nothing is sent, but the run times below are still
			// updated with NoSmtpSettings.
			if (mailer.HasValidSettings())
			{
				try
				{
					ExecuteJob(budgetScheduledNotificationId, mailer);
				}
				catch (Exception ex)
				{
					// Any exception is recorded as SmtpFailure, including the case where the
					// notification or a user is not found.
					errorStatus = ScheduledTaskErrorStatus.SmtpFailure;
					ServiceLogger.LogException(ex, ClassName, "ExecuteQuartzJob");
				}
			}
			else
			{
				errorStatus = ScheduledTaskErrorStatus.NoSmtpSettings;
			}
			using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
			{
				// Update date information
				var reminder = entities.BudgetScheduledNotifications.Find(budgetScheduledNotificationId);
				var nextRunTimes = ScheduledEventMaster.GetSortedTriggerTimesOfJob(context.JobDetail);
				// If the row is gone or the job has no trigger times, nothing is saved, so the
				// previous run times and status remain.
				if (reminder != null && nextRunTimes.Any())
				{
					reminder.NextRunTime = nextRunTimes.First();
					// LastRunTime is stored in UTC.
					reminder.LastRunTime = DateTime.UtcNow;
					reminder.ErrorStatus = (short)errorStatus;
					entities.SaveChanges();
				}
			}
		}
		private static MessageInfo CreateMessage(JetServiceEntities entities, BudgetFormAssignmentModel assignment, BudgetScheduledNotificationModel notification, BudgetAssignmentRole role, EmailAddress fromEmail)
		{
			// Looks up the approver or the contributor, depending on the role the message is for.
			var assignedUser = entities.FindUser(role == BudgetAssignmentRole.Approver ? assignment.ApproverId : assignment.ContributorId);
			var to = new EmailAddress(assignedUser.Name, assignedUser.EmailAddress); 

			// The templates take these placeholders: {0} in the subject is the assignment name; in
			// the body, {0} is the full name, or the name if there is none, {1} the short deadline
			// date, {2} the budget id and {3} the assignment id. Higher indexes make string.Format
			// throw.
			var subject = string.Format(notification.EmailSubject, assignment.Name);
			var body = string.Format(notification.EmailBody,
				assignedUser.FullName ?? assignedUser.Name, 
				assignment.Deadline.ToShortDateString(),
				assignment.BudgetId,
				assignment.Id);
			return new MessageInfo(new[] { to }, fromEmail, subject, body);
		}
	}
}
