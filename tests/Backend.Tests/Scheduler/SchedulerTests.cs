/*
 * Tests JetTaskScheduler against the Windows Task Scheduler: a weekly task run logged off, a
 * disabled task, and a name the scheduler refuses. Each test uses a name made unique with part of
 * a GUID. The first two tests remove their task in finally, and only when it is present. The first
 * test reads the registered task back through the Task Scheduler COM interfaces. Its run level is
 * raised by a separate process after Add returns, so that test polls until the change appears.
 */
using System;
using System.Threading;
using GartaDex;
using Telrirex.Framework;
using Telrirex.Scheduler;
using Telrirex.Scheduler.Interop.V1;
using Telrirex.Scheduler.Interop.V2;
using Xunit;
using TaskStatus = Telrirex.Scheduler.Interop.V1.TaskStatus;

namespace Backend.Tests.Scheduler
{
    public class SchedulerTests
    {
        [Fact]
        public void A_task_run_logged_off_is_created_and_the_elevation_helper_raises_it_to_highest()
        {
            // "Test" plus the first 8 hex digits of a GUID keeps runs from colliding with earlier
            // tasks.
            string name = "Test" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // 7 January 2030 is a Monday, and Monday is among the weekdays, so the first run falls
            // on the start itself.
            var start = new DateTime(2030, 1, 7, 9, 30, 0); // a Monday
            var task = new TaskInfo(name, @"DOMAIN\user")
            {
                Password = "secret",
                RunLoggedOff = true,
                Parameters = new AutoPilotCommand { InputPath = "/tmp/in.xlsx", OutputPath = "/tmp/out.xlsx" }.ToString(),
                TriggerInfo = new TaskTriggerInfo { Type = TriggerType.RunWeekly, StartDateTime = start, WeeksInterval = 1, WeekDays = new WeekDayCollection(WeekDays.Monday | WeekDays.Friday) }
            };
            var scheduler = new JetTaskScheduler();
            try
            {
                scheduler.Add(task);

                // Add started the elevation helper (Telrirex.Scheduler.Elevation.exe) with the encrypted account.
                IRegisteredTask registered = null;
                // Polls up to 120 times at 500 ms, about a minute, re-reading the task each time.
                // registered keeps the last read, so the assertion below reports the final state
                // when the limit is reached.
                for (int i = 0; i < 120 && (registered = new TaskSchedulerClass().GetFolder("\\").GetTask(name)).Definition.Principal.RunLevel != TaskRunLevel.Highest; i++)
                {
                    Thread.Sleep(500);
                }
                Assert.Equal(TaskRunLevel.Highest, registered.Definition.Principal.RunLevel);
                // A stored password with logged-off running gives this logon type.
                Assert.Equal(TaskLogonType.InteractiveTokenOrPassword, registered.Definition.Principal.LogonType);

                TaskInfo stored = scheduler.GetTask(name);
                Assert.Equal(@"DOMAIN\user", stored.Account);
                Assert.True(stored.RunLoggedOff);
                Assert.Equal(TaskStatus.NeverRun, stored.Status);
                // The next run time equals the start because the start is a Monday within the
                // chosen days.
                Assert.Equal(start, stored.NextRunTime);
                Assert.Equal(WeekDays.Monday | WeekDays.Friday, stored.TriggerInfo.WeekDays.Days);
                // The parameters round-trip through AutoPilotCommand's string form, so the input
                // path is read back from the stored task.
                Assert.Equal("/tmp/in.xlsx", new AutoPilotCommand(stored.Parameters).InputPath);
            }
            finally
            {
                // Checking first means that a failed Add leaves nothing to remove, so the finally
                // block doesn't throw and hide the original failure.
                if (scheduler.GetTasks().Contains(task))
                {
                    scheduler.Remove(task);
                }
            }
        }

        [Fact]
        public void A_disabled_task_run_only_when_logged_on_is_stored_disabled()
        {
            var task = new TaskInfo("Test" + Guid.NewGuid().ToString("N").Substring(0, 8)) { Disabled = true, Parameters = new AutoPilotCommand().ToString() };
            var scheduler = new JetTaskScheduler();
            try
            {
                scheduler.Add(task);

                Assert.True(scheduler.GetTask(task.Name).Disabled);
            }
            finally
            {
                if (scheduler.GetTasks().Contains(task))
                {
                    scheduler.Remove(task);
                }
            }
        }

        [Fact]
        public void A_name_the_scheduler_cannot_store_is_refused_and_leaves_no_task()
        {
            // The only character in this name that is not a letter is the dot.
            var task = new TaskInfo("Monthly.Report", @"DOMAIN\user") { Parameters = new AutoPilotCommand().ToString() };
            var scheduler = new JetTaskScheduler();

            var error = Assert.Throws<BelroTiaException>(() => scheduler.Add(task));

            Assert.Contains(GartaDex.Resources.StringResources.TaskCreationInvalidCharacterMessage, error.Message);
            // The refusal must leave no partly created task behind.
            Assert.False(scheduler.GetTasks().Contains(task));
        }
    }
}
