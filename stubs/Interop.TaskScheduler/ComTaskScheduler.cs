// Stands in for the Windows Task Scheduler 1.0 COM class (mstask): its work items are the files of TaskStore.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using InteropMarshal = System.Runtime.InteropServices.Marshal;

namespace Telrirex.Scheduler.Interop.V1
{
    /// <summary>
    /// Stands in for the Task Scheduler 1.0 COM class (CTaskScheduler), which these machines lack:
    /// the work items are the files of <see cref="TaskStore"/>.
    /// </summary>
    [Guid("148BD52A-A2AB-11CE-B11F-00AA00530503")]
    internal class ComTaskScheduler : ITaskScheduler
    {
        public void Enum(out IEnumWorkItems enumWorkItems)
        {
            enumWorkItems = new WorkItemEnumerator(TaskStore.Names());
        }

        /// <summary>
        /// Ignores riid and always hands back a ComTask, whereas Windows returns the interface that
        /// riid asks for.
        /// </summary>
        public void Activate(string name, ref Guid riid, out object unknown)
        {
            unknown = new ComTask(TaskStore.Load(name));
        }

        public void Delete(string name)
        {
            TaskStore.Delete(name);
        }

        /// <summary>
        /// The new work item is kept only once it is saved through IPersistFile.
        /// </summary>
        public void NewWorkItem(string name, ref Guid clsid, ref Guid riid, out object unknown)
        {
            if (TaskStore.Exists(name))
            {
                throw new COMException("The task '" + name + "' already exists.", TaskStore.FileExists);
            }
            unknown = new ComTask(new StoredTask { Name = TaskStore.BareName(name) });
        }

        /// <summary>
        /// Hands out the names as a CoTaskMem array of CoTaskMem strings, which the caller frees.
        /// </summary>
        private class WorkItemEnumerator : IEnumWorkItems
        {
            private readonly Queue<string> myNames;

            public WorkItemEnumerator(IEnumerable<string> names)
            {
                myNames = new Queue<string>(names);
            }

            public int Next(uint requested, out IntPtr names, out uint fetched)
            {
                var batch = new List<string>();
                while (batch.Count < requested && myNames.Count > 0)
                {
                    batch.Add(myNames.Dequeue());
                }

                fetched = (uint)batch.Count;
                names = IntPtr.Zero;
                if (batch.Count > 0)
                {
                    names = InteropMarshal.AllocCoTaskMem(IntPtr.Size * batch.Count);
                    for (int i = 0; i < batch.Count; i++)
                    {
                        InteropMarshal.WriteIntPtr(names, i * IntPtr.Size, InteropMarshal.StringToCoTaskMemUni(batch[i]));
                    }
                }
                return fetched == requested ? 0 : 1;
            }
        }
    }

    /// <summary>
    /// Stands in for a Task Scheduler 1.0 work item (CTask): one stored task, written back by
    /// IPersistFile.Save. Strings are returned in CoTaskMem, which the caller frees.
    /// </summary>
    [Guid("148BD520-A2AB-11CE-B11F-00AA00530503")]
    internal class ComTask : ITask, IPersistFile
    {
        private readonly StoredTask myTask;

        internal ComTask(StoredTask task)
        {
            myTask = task;
        }

        /// <summary>
        /// Unlike Windows, which appends a trigger under the next index, this replaces the task's
        /// only trigger and always reports index 0.
        /// </summary>
        public void CreateTrigger(out ushort newTriggerIndex, out ITaskTrigger trigger)
        {
            // One trigger per task is all the scheduler uses.
            myTask.Trigger = new ComTaskTrigger();
            newTriggerIndex = 0;
            trigger = new TaskTrigger(myTask);
        }

        public void GetTriggerCount(out ushort count) => count = (ushort)(myTask.Trigger.HasValue ? 1 : 0);

        public void GetTrigger(ushort triggerIndex, out ITaskTrigger trigger)
        {
            if (!myTask.Trigger.HasValue || triggerIndex != 0)
            {
                throw new COMException("The trigger does not exist.", TaskStore.FileNotFound);
            }
            trigger = new TaskTrigger(myTask);
        }

        /// <summary>
        /// Ignores triggerIndex and composes its own English text, not the wording Windows
        /// produces.
        /// </summary>
        public void GetTriggerString(ushort triggerIndex, out IntPtr triggerString)
        {
            var trigger = myTask.Trigger.Value;
            var start = new DateTime(trigger.BeginYear, trigger.BeginMonth, trigger.BeginDay, trigger.StartHour, trigger.StartMinute, 0);
            triggerString = InteropMarshal.StringToCoTaskMemUni(string.Format("At {0:t} {1}, starting {0:d}", start, Describe(trigger)));
        }

        /// <summary>
        /// The deadline is dropped, so GetIdleWait always gives 0 for it, while Windows keeps both
        /// values.
        /// </summary>
        public void SetIdleWait(ushort idleMinutes, ushort deadlineMinutes) => myTask.IdleMinutes = idleMinutes;

        public void GetIdleWait(out ushort idleMinutes, out ushort deadlineMinutes)
        {
            idleMinutes = myTask.IdleMinutes;
            deadlineMinutes = 0;
        }

        /// <summary>
        /// Starts the task's program now and records the run; a disabled task does not run.
        /// </summary>
        public void Run()
        {
            // Unlike Windows, where the service starts the task asynchronously, this starts the
            // program directly from this process and records result 0 without waiting for it to
            // exit.
            if (myTask.Disabled)
            {
                throw new COMException("The task is disabled.", unchecked((int)0x80041302));
            }
            if (!File.Exists(myTask.ApplicationName))
            {
                throw new COMException("The task's program does not exist.", TaskStore.FileNotFound);
            }
            Process.Start(new ProcessStartInfo(myTask.ApplicationName, myTask.Parameters) { UseShellExecute = false });
            myTask.LastRunTime = DateTime.Now;
            myTask.LastResult = 0;
            TaskStore.Save(myTask);
        }

        /// <summary>
        /// Always fails as not running, since no running instance is tracked here; Windows ends the
        /// task's running process.
        /// </summary>
        public void Terminate()
        {
            throw new COMException("The task is not running.", unchecked((int)0x80041306));
        }

        public void GetMostRecentRunTime(ref SystemTime lastRun) => lastRun = ToSystemTime(myTask.LastRunTime);

        public void GetNextRunTime(ref SystemTime nextRun) => nextRun = ToSystemTime(myTask.NextRunTime());

        public void GetStatus(out int status)
        {
            status = (int)(myTask.Disabled ? TaskStatus.Disabled
                : !myTask.Trigger.HasValue ? TaskStatus.NotScheduled
                : !myTask.LastRunTime.HasValue ? TaskStatus.NeverRun
                : TaskStatus.Ready);
        }

        public void SetCreator(string creator) => myTask.Creator = creator;

        public void GetCreator(out IntPtr creator) => creator = InteropMarshal.StringToCoTaskMemUni(myTask.Creator);

        public void SetFlags(uint flags) => myTask.Flags = flags;

        public void GetFlags(out uint flags) => flags = myTask.Flags;

        /// <summary>
        /// Only whether a password was given is kept, not the password itself, which Windows stores
        /// for running the task.
        /// </summary>
        public void SetAccountInformation(string accountName, IntPtr password)
        {
            myTask.Account = accountName;
            myTask.HasPassword = password != IntPtr.Zero;
        }

        public void GetAccountInformation(out IntPtr accountName) => accountName = InteropMarshal.StringToCoTaskMemUni(myTask.Account);

        public void SetApplicationName(string applicationName) => myTask.ApplicationName = applicationName;

        public void GetApplicationName(out IntPtr applicationName) => applicationName = InteropMarshal.StringToCoTaskMemUni(myTask.ApplicationName);

        public void SetParameters(string parameters) => myTask.Parameters = parameters;

        public void GetParameters(out IntPtr parameters) => parameters = InteropMarshal.StringToCoTaskMemUni(myTask.Parameters);

        /// <summary>
        /// Writes the task; its 2.0 logon type follows from the account and flags, as Windows
        /// shows a 1.0 task: run only when logged on, or with the stored password otherwise.
        /// </summary>
        public void Save(string fileName, bool remember)
        {
            // fileName and remember are ignored: the task always goes to its TaskStore file, while
            // Windows writes to the named file.
            myTask.LogonType = (myTask.Flags & (uint)TaskFlags.RunOnlyIfLoggedOn) == 0 && myTask.HasPassword
                ? (int)V2.TaskLogonType.InteractiveTokenOrPassword
                : (int)V2.TaskLogonType.InteractiveToken;
            TaskStore.Save(myTask);
        }

        public void GetClassID(out Guid classId) => classId = GetType().GUID;

        /// <summary>
        /// Always 0, which in IPersistFile means there are unsaved changes.
        /// </summary>
        public int IsDirty() => 0;

        /// <summary>
        /// Loading from a file is not served here, unlike Windows.
        /// </summary>
        public void Load(string fileName, int mode) => throw new NotSupportedException();

        public void SaveCompleted(string fileName) { }

        public void GetCurFile(out string fileName) => fileName = Path.Combine(TaskStore.Folder, myTask.Name + TaskStore.JobExtension);

        private static SystemTime ToSystemTime(DateTime? time)
        {
            return time.HasValue
                ? new SystemTime { Year = (ushort)time.Value.Year, Month = (ushort)time.Value.Month, DayOfWeek = (ushort)time.Value.DayOfWeek, Day = (ushort)time.Value.Day, Hour = (ushort)time.Value.Hour, Minute = (ushort)time.Value.Minute, Second = (ushort)time.Value.Second }
                : new SystemTime();
        }

        private static string Describe(ComTaskTrigger trigger)
        {
            switch (trigger.Type)
            {
                case TriggerType.RunOnce: return "once";
                case TriggerType.RunDaily: return "every " + trigger.Data.Daily.DaysInterval + " day(s)";
                case TriggerType.RunWeekly: return "every " + trigger.Data.Weekly.WeeksInterval + " week(s) on " + (WeekDays)trigger.Data.Weekly.WeekDays;
                case TriggerType.RunMonthly: return "on day(s) " + string.Join(", ", Enumerable.Range(1, 31).Where(d => (trigger.Data.MonthlyDate.Days & (1u << (d - 1))) != 0)) + " of " + (Months)trigger.Data.MonthlyDate.Months;
                case TriggerType.RunMonthlyDOW: return "on the " + (WeeksOfTheMonth)trigger.Data.MonthlyDOW.WeekOfTheMonth + " " + (WeekDays)trigger.Data.MonthlyDOW.WeekDays + " of " + (Months)trigger.Data.MonthlyDOW.Months;
                default: return trigger.Type.ToString();
            }
        }

        /// <summary>
        /// The task's one trigger; setting it changes the task, which Save then writes.
        /// </summary>
        private class TaskTrigger : ITaskTrigger
        {
            private readonly StoredTask myTask;

            public TaskTrigger(StoredTask task)
            {
                myTask = task;
            }

            public void SetTrigger(ref ComTaskTrigger trigger) => myTask.Trigger = trigger;

            public void GetTrigger(ref ComTaskTrigger trigger) => trigger = myTask.Trigger.Value;
        }
    }
}
