/*
 * Keeps one shared Quartz scheduler whose SQL Server job store uses the same connection string as
 * the entity context, and schedules jobs for scheduled tasks and budget notifications on it. The
 * two bulk methods start the scheduler, read the enabled rows on a thread-pool task and pass each
 * model, together with its built job, to ScheduleEvent. A row that fails is logged and skipped.
 * ScheduleEvent removes the job's existing triggers and, for daily and weekly recurrences, adjusts
 * the start time. It then builds triggers in the event's time zone, stores the job with
 * replacement, and resumes or pauses it. The scheduler is created lazily, under a lock, on first
 * use.
 */
namespace Telrirex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using BelviDor.Database.Entities;

    using Telrirex.Services.Budgeting;
    using Telrirex.Services.Shared.Models;
    using Telrirex.Services.Shared.Models.Budgeting;

    using Quartz;
    using Quartz.Impl;

    using TimeZoneConverter;

    /// <summary>
    /// The ScheduledEventMaster schedules scheduled tasks and budget notifications with Quartz.
    /// </summary>
    static class ScheduledEventMaster
    {
        /// <summary>
        /// The CLASSNAME represents the name of the class for logging
        /// </summary>
        const string ClassName = "ScheduledEventMaster";

        /// <summary>
        /// Created on first access through SyncLock; it guards the lazy creation of myScheduler.
        /// </summary>
        static object mySyncLock;
        /// <summary>
        /// Set once by the Scheduler getter and reused by every method here.
        /// </summary>
        static IScheduler myScheduler;

        /// <summary>
        /// Map from long keys to timers, created on first access through Jobs.
        /// </summary>
        static Dictionary<long, Timer> myJobs;

        #region Public Methods

        /// <summary>
        /// Gets the sync lock.
        /// </summary>
        /// <value>The sync lock.</value>
        static object SyncLock
        {
            get
            {
                if (mySyncLock == null)
                {
                    mySyncLock = new object();
                }
                return mySyncLock;
            }
        }

        /// <summary>
        /// Gets the scheduler.
        /// </summary>
        /// <value>The scheduler.</value>
        public static IScheduler Scheduler
        {
            get
            {
                // The lock keeps concurrent first callers from each building a scheduler; creating
                // one also opens a database context to read the connection string.
                lock (SyncLock)
                {
                    if (myScheduler == null)
                    {
                        myScheduler = GetScheduler();
                    }
                    return myScheduler;
                }
            }
        }

        /// <summary>
        /// Gets the jobs.
        /// </summary>
        /// <value>The jobs.</value>
        static Dictionary<long, Timer> Jobs
        {
            get
            {
                if (myJobs == null)
                {
                    myJobs = new Dictionary<long, Timer>();
                }
                return myJobs;
            }
        }

        /// <summary>
        /// Schedules an event.
        /// </summary>
        /// <param name="scheduleEvent">The schedule event.</param>
        /// <typeparam name="T"></typeparam>
        /// <returns>T.</returns>
        public static T ScheduleEvent<T>(T scheduleEvent, IJobDetail job) where T : ScheduledEventBase
        {
            // The job's old triggers are removed before new ones are built, so a rescheduled event
            // never keeps triggers from its previous recurrence.
            ServiceLogger.LogEnterMethod(ClassName, "ScheduleEvent", "Job: {0}", job.Key);

            // If the start time is in the past, we will fire it immediately.
            RemoveScheduledTriggers(job.Key);
            ISet<ITrigger> newTriggers;

            // Only daily and weekly recurrences have their start time adjusted; other types keep
            // the start time they were given.
            if (scheduleEvent.RecurrenceType == RecurrenceType.Daily || scheduleEvent.RecurrenceType == RecurrenceType.Weekly)
            {
                // The cast is evaluated only when the start is in the past, because &&
                // short-circuits. Example: a start of yesterday 09:00 with RunsBetweenSetTimes
                // true becomes the current UTC time; otherwise the start is converted with
                // ToUniversalTime.
                if (scheduleEvent.Recurrence.StartTime.Value.CompareTo(DateTime.UtcNow) < 0
                    && ((MinutelySchedule)scheduleEvent.Recurrence).RunsBetweenSetTimes)
                {
                    // StartTime is nullable, and .Value above throws when it has no value.
                    scheduleEvent.Recurrence.StartTime = DateTime.UtcNow;
                }
                else
                {
                    scheduleEvent.Recurrence.StartTime = scheduleEvent.Recurrence.StartTime.Value.ToUniversalTime();
                }
            }

            // The triggers come from the recurrence, evaluated in the event's own time zone.
            newTriggers = BuildEventTriggers(scheduleEvent);

            // Schedule all
            Scheduler.ScheduleJob(job, newTriggers.ToList(), true).GetAwaiter().GetResult();

            // Enable/Disable job
            if (scheduleEvent.IsEnabled)
            {
                // NextRunTime is the earliest next fire time across all of the job's triggers. A
                // paused event keeps whatever NextRunTime it already had.
                Scheduler.ResumeJob(job.Key).GetAwaiter().GetResult();
                scheduleEvent.NextRunTime = GetSortedTriggerTimesOfJob(job).First();
            }
            else
            {
                Scheduler.PauseJob(job.Key).GetAwaiter().GetResult();
            }
            return scheduleEvent;
        }

        /// <summary>
        /// Triggers can have overlapping  times, especially if the user
        /// is specifying both start time and some of the days.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public static IEnumerable<DateTime> GetSortedTriggerTimesOfJob(IJobDetail job)
        {
            // Example: triggers firing next at 10:00 and 08:00 give [08:00, 10:00]; equal times
            // are kept, not merged. A trigger with no next fire time makes .Value throw.
            List<ITrigger> jobTriggers = Scheduler.GetTriggersOfJob(job.Key).GetAwaiter().GetResult().ToList();
            List<DateTime> jobTriggerStartTimes = new List<DateTime>();

            jobTriggers.ForEach(t =>
            {
                jobTriggerStartTimes.Add(t.GetNextFireTimeUtc().Value.UtcDateTime);
            });

            jobTriggerStartTimes.Sort((a, b) => a.CompareTo(b));
            return jobTriggerStartTimes;
        }

        /// <summary>
        /// Deletes the scheduled event.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="groupKey">The group Key.</param>
        public static void DeleteScheduledEvent(long id, string groupKey)
        {
            // The job key is the id as a string within the given group. If no such job exists,
            // nothing happens; deleting a job also removes its triggers.
            ServiceLogger.LogEnterMethod(ClassName, "DeleteScheduledEvent", "Delete job group: {0} ID: {1} ", groupKey, id);
            // Remove the event and remove the job.
            JobKey jobKey = JobKey.Create(id.ToString(), groupKey);

            if (Scheduler.CheckExists(jobKey).GetAwaiter().GetResult())
            {
                Scheduler.DeleteJob(jobKey).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Schedules the scheduled tasks async.
        /// </summary>
        public static async void ScheduleScheduledTasksAsync()
        {
            // Scheduler.Start runs synchronously on the caller's thread before the database work
            // moves to a thread-pool task. Each enabled task is scheduled in turn, and a failure
            // on one is logged without stopping the loop.
            ServiceLogger.LogEnterMethod(ClassName, "ScheduleScheduledTasksAsync");

            // Create the job, add it to the scheduler
            Scheduler.Start().GetAwaiter().GetResult();

            await Task.Run(
                    () =>
                    {
                        using (JetServiceEntities context = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                        {
                                // Only enabled rows are read. Each is turned into a model using
                                // its own user before its job is built.
                                foreach (ScheduledTaskEntity entity in context.ScheduledTaskEntities
                                                                              .Where(task => task.Enabled))
                                {
                                    try
                                    {
                                        ScheduledTask schedule = entity.ToModel(context, entity.User);
                                        ScheduleEvent(schedule, ScheduledTaskJob.BuildJob(schedule));
                                    }
                                    catch (Exception ex)
                                    {
                                        ServiceLogger.LogException(ex, ClassName, "ScheduleScheduledTasksAsync");
                                    }
                                }
                        }
                    });
        }

        /// <summary>
        /// Schedules the budget notifications async.
        /// </summary>
        public static async void ScheduleBudgetNotificationsAsync()
        {
            // Uses the same pattern as ScheduleScheduledTasksAsync, applied to enabled budget
            // notifications instead of scheduled tasks.
            ServiceLogger.LogEnterMethod(ClassName, "ScheduleBudgetNotificationsAsync");

            // Create the job, add it to the scheduler
            Scheduler.Start().GetAwaiter().GetResult();

            await Task.Run(
                    () =>
                    {
                        using (JetServiceEntities context = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                        {
                            foreach (BudgetScheduledNotification notification in context.BudgetScheduledNotifications
                                                                          .Where(task => task.Enabled))
                            {
                                try
                                {
                                    BudgetScheduledNotificationModel notificationModel = notification.ToModel();
                                    ScheduleEvent(notificationModel, BudgetScheduledNotificationJob.BuildJob(notificationModel));
                                }
                                catch (Exception ex)
                                {
                                    ServiceLogger.LogException(ex, ClassName, "ScheduleBudgetNotificationsAsync");
                                }
                            }
                        }
                    });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// GetScheduler does what it says.
        /// </summary>
        /// <returns>IScheduler.</returns>
        static IScheduler GetScheduler()
        {
            // The scheduler returned is not yet started; the bulk scheduling methods start it.
            ISchedulerFactory schedulerFactory = new StdSchedulerFactory(GetAdoJobStoreProperties());
            return schedulerFactory.GetScheduler().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the properties object and sets up the quartz storage locations for database access.
        /// http://www.quartz-scheduler.org/documentation/tutorial/quartz.properties
        /// </summary>
        /// <returns>NameValueCollection.</returns>
        static NameValueCollection GetAdoJobStoreProperties()
        {
            // The context is opened only to read its connection string, so the Quartz tables live
            // in the same database under the QRTZ_ prefix.
            using (JetServiceEntities context = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                string connStr = context.Database.Connection.ConnectionString;
                // JobStoreTX runs its own transactions against SQL Server through
                // SqlServerDelegate, with row-update locking between scheduler instances.
                // useProperties set to true means job data map values are stored as strings.
                return new NameValueCollection
                    {
                        {
                            "quartz.jobStore.lockHandler.type",
                            "Quartz.Impl.AdoJobStore.UpdateLockRowSemaphore, Quartz"
                        },
                        {
                            "quartz.jobStore.driverDelegateType",
                            "Quartz.Impl.AdoJobStore.SqlServerDelegate, Quartz"
                        },
                        {
                            "quartz.jobStore.dataSource",
                            "default"
                        },
                        {
                            "quartz.dataSource.default.connectionString",
                            connStr
                        },
                        {
                            "quartz.dataSource.default.provider",
                            "SqlServer"
                        },
                        {
                            "quartz.jobStore.type",
                            "Quartz.Impl.AdoJobStore.JobStoreTX, Quartz"
                        },
                        {
                            "quartz.jobStore.useProperties",
                            "true"
                        },
                        {
                            "quartz.jobStore.tablePrefix",
                            "QRTZ_"
                        },
                        {
                            // Quartz 3 asks for it; binary is the form the 2.x job store wrote.
                            "quartz.serializer.type",
                            "binary"
                        }
                    };
            }
        }

        /// <summary>
        /// Builds the event triggers.
        /// </summary>
        /// <param name="scheduledEvent">The scheduled event.</param>
        /// <returns>The triggers.</returns>
        static ISet<ITrigger> BuildEventTriggers(ScheduledEventBase scheduledEvent)
        {
            ISet<ITrigger> theTriggers;

            // Build triggers based on how often they're supposed to run.
            theTriggers = scheduledEvent.Recurrence.GetTriggers(scheduledEvent.TriggerId, GetTimeZoneInfo(scheduledEvent.TimeZone));
            // Writes one log line per trigger, numbered from 1; Count() enumerates the set on each
            // pass.
            for (int i = 1; i <= theTriggers.Count(); i++)
            {
                ServiceLogger.AddLogEntry(ClassName, "BuildEventTriggers", "Creating trigger #{0} for task {1}.", i, scheduledEvent.Id);
            }

            return theTriggers;
        }

        /// <summary>
        /// Unschedule any existing triggers.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        static void RemoveScheduledTriggers(JobKey jobKey)
        {
            // Collects the keys of every trigger currently attached to the job and unschedules
            // them in one call, only when there is at least one.
            List<TriggerKey> keys = new List<TriggerKey>();
            List<ITrigger> jobTriggers = Scheduler.GetTriggersOfJob(jobKey).GetAwaiter().GetResult().ToList();

            jobTriggers.ForEach(
                delegate(ITrigger trigger) { keys.Add(trigger.Key); });

            if (keys.Count > 0)
            {
                Scheduler.UnscheduleJobs(keys).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// A null zone name falls back to Etc/UTC, and an InvalidTimeZoneException falls back to
        /// UTC. TZConvert accepts both IANA and Windows ids. An unknown id raises a different
        /// exception, which is not caught here and reaches the caller of ScheduleEvent.
        /// </summary>
        static TimeZoneInfo GetTimeZoneInfo(string timeZone)
        {
            TimeZoneInfo timeZoneInfo;
            try
            {
                timeZoneInfo = TZConvert.GetTimeZoneInfo(timeZone ?? "Etc/UTC");
            }
            catch (InvalidTimeZoneException)
            {
                timeZoneInfo = TimeZoneInfo.Utc;
            }

            return timeZoneInfo;
        }

        #endregion
    }
}
