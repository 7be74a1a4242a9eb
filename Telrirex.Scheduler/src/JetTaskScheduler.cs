using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Jet.Encryption;
using Telrirex.Framework;
using Telrirex.Scheduler.Interop;
using Telrirex.Scheduler.Interop.V1;
using Telrirex.Scheduler.Interop.V2;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Telrirex.Scheduler
{
    class JetTaskScheduler
    {
        #region Constants

        const string OutlookApplicationFullName = "Outlook.Application";
        const string OutlookProcessName = "OUTLOOK";
        const ushort FirstTriggerIndex = 0;

        const int TasksToFetch = 1000;

        /// <summary>
        /// Data for interacting with the task scheduler command-line utility
        /// </summary>
        const string TaskSchedulerCommandLineUtility = "schtasks.exe";
        internal static readonly HashSet<char> IllegalNameCharacters = new HashSet<char>(new char[] { '\\', '/', ':', '*', '?', '.', '"', '<', '>', '|' });
        #endregion

        #region Public Methods

        /// <summary>
        /// Re-registers an existing root-folder task with the highest run level. The account and
        /// password are needed because TaskCreation.Update stores the credentials again.
        /// </summary>
        public static void SetHighestPrivilegeLevel(string taskName, string account, string password)
        {
            var taskService = new TaskSchedulerClass();
            ITaskFolder taskFolder = null;
            ITaskDefinition taskDefinition = null;
            IPrincipal principal = null;
            IRegisteredTask task = null;

            try
            {
                taskService.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                taskFolder = taskService.GetFolder("\\");

                IRegisteredTask registeredTask;

                try
                {
                    registeredTask = taskFolder.GetTask(taskName);
                }
                catch (FileNotFoundException e)
                {
                    // FYI The FileNotFoundException is caught here as a work-around because the error coming back from the
                    // action of 'overwriting its own task' is FileNotFound
                    throw new BelroTiaException(string.Format(StringResources.SetHighestPrivilegesFailedMessage, taskName));
                }


                taskDefinition = registeredTask.Definition;

                principal = taskDefinition.Principal;
                // The run level is read back after being set, and a mismatch throws before
                // anything is registered.
                principal.RunLevel = TaskRunLevel.Highest;

                // Make sure the changes took
                if (principal.RunLevel != TaskRunLevel.Highest)
                {
                    throw new BelroTiaException(string.Format(StringResources.SetHighestPrivilegesFailedMessage, taskName));
                }

                // Overwrite the current task with one that has higher privilege
                task = taskFolder.RegisterTaskDefinition(registeredTask.Path,
                                                             taskDefinition,
                                                             TaskCreation.Update,
                                                             account,
                                                             password,
                                                             principal.LogonType,
                                                             Type.Missing);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new TaskCreationAccessException(e);
            }
            finally
            {
                Marshal.ReleaseComObject(taskService);

                if (taskFolder != null)
                {
                    Marshal.ReleaseComObject(taskFolder);
                }
                if (task != null)
                {
                    Marshal.ReleaseComObject(task);
                }
                if (taskDefinition != null)
                {
                    Marshal.ReleaseComObject(taskDefinition);
                }
                if (principal != null)
                {
                    Marshal.ReleaseComObject(principal);
                }
                if (task != null)
                {
                    Marshal.ReleaseComObject(task);
                }
            }
        }

        /// <summary>
        /// Adds the specified task
        /// </summary>
        /// <param name="task">Task to add</param>
        public void Add(TaskInfo task)
        {
            // Make sure the task does not already exist
            if (GetTasks().Contains(task))
            {
                throw new BelroTiaException(string.Format(StringResources.TaskAlreadyExistsMessage, task.Name));
            }

            // Create the task scheduler object
            ITaskScheduler scheduler = new ComTaskScheduler();
            ITask nativeTask = null;

            // Create the task

            try
            {
                nativeTask = CreateTask(scheduler, task.Name);

                // Set task properties
                if (!string.IsNullOrEmpty(task.Account) && !string.IsNullOrEmpty(task.Password))
                {
                    SetAccount(nativeTask, task.Account, task.Password);
                }
                if (!string.IsNullOrEmpty(task.Parameters))
                {
                    nativeTask.SetParameters(task.Parameters);
                }
                if (!string.IsNullOrEmpty(task.Creator))
                {
                    nativeTask.SetCreator(task.Creator);
                }
                // Set task trigger
                if (task.TriggerInfo != null)
                {
                    CreateTaskTrigger(nativeTask, task.TriggerInfo);
                }
                if (task.Disabled)
                {
                    nativeTask.SetFlags((uint)TaskFlags.Disabled);
                }
                // 0x2000 is passed as a raw flag for "run only if logged on". SetFlags replaces
                // all flags, so for a disabled task that is not run logged off, this call
                // sets the Disabled flag again together with 0x2000.
                if (!task.RunLoggedOff)
                {
                    // Run only if logged on
                    nativeTask.SetFlags(0x2000u | (task.Disabled ? (uint)TaskFlags.Disabled : 0u));
                }

                // Set task application, which is always the autopilot executable
                nativeTask.SetApplicationName(AutoPilotCommand.AutoPilotPath);

                // Save changes to a scheduled task file. 
                SaveTask(nativeTask);

                // Elevation runs only after SaveTask, because the elevation process looks the task
                // up by name and so needs it to exist already.
                if (task.RunLoggedOff)
                {
                    RunSchedulerElevation(task.Name, task.Account, task.Password);
                }
            }
            catch (Exception ex)
            {
                // Ensure possible leftover task is removed
                try
                {
                    // GetTasks() will throw a com exception if the last remaining task is removed
                    if (GetTasks().Contains(task))
                    {
                        Remove(task);
                    }
                }
                catch
                {
                }

                // Translate exception
                throw new BelroTiaException(string.Format(StringResources.TaskCreationFailedMessage, task.Name, Environment.NewLine, ex.GetErrorMessage(false)));
            }
            finally
            {
                if (nativeTask != null)
                {
                    Marshal.ReleaseComObject(nativeTask);
                }
                Marshal.ReleaseComObject(scheduler);
            }
        }

        /// <summary>
        /// Ends the specified task
        /// </summary>
        /// <param name="taskName">Task name</param>
        public void EndTask(string taskName)
        {
            // Major version above 5 means Vista or later, which uses schtasks. XP and earlier use
            // the V1 COM interface.
            if (Environment.OSVersion.Version.Major > 5)
            {
                // Vista and up
                EndTaskScheduler20(taskName);
            }
            else
            {
                // XP and down
                EndTaskTaskScheduler11(taskName);
            }
        }

        public TaskInfo GetTask(string name)
        {
            var nameTask = new TaskInfo(name);

            if (!GetTasks().Contains(nameTask))
            {
                throw new ArgumentException(string.Format(StringResources.TaskDoesNotExistMessage, name));
            }

            ITaskScheduler scheduler = new ComTaskScheduler();
            TaskInfo taskInfo = null;

            try
            {
                var nativeTask = GetTask(scheduler, name);

                try
                {
                    if (nativeTask != null)
                    {
                        taskInfo = BuildTask(nativeTask, name);
                    }
                }
                finally
                {
                    if (nativeTask != null)
                    {
                        Marshal.ReleaseComObject(nativeTask);
                    }
                }
            }
            finally
            {
                Marshal.ReleaseComObject(scheduler);
            }

            return taskInfo;
        }

        /// <summary>
        /// Returns all tasks above
        /// </summary>
        /// <returns>List of all BelroTia scheduled tasks</returns>
        public TaskInfoCollection GetTasks()
        {
            return GetTasks(string.Empty);
        }

        public TaskInfoCollection GetTasks(string account)
        {
            var tasks = new TaskInfoCollection();

            ITaskScheduler scheduler = new ComTaskScheduler();

            try
            {
                var taskNames = GetTaskNames(scheduler);

                // Sort the tasks alphabetically
                taskNames.Sort(StringComparer.CurrentCultureIgnoreCase);

                // Populate the collection
                foreach (var name in taskNames)
                {
                    ITask nativeTask = null;

                    try
                    {
                        nativeTask = GetTask(scheduler, name);
                        // GetTask returns null when activation failed and the error was already
                        // handled, so such names are skipped.
                        if (nativeTask != null && IsBelroTiaTask(nativeTask))
                        {
                            TaskInfo taskInfo = BuildTask(nativeTask, name);
                            // An empty account returns every AutoPilot task. Otherwise the match
                            // is a case-insensitive comparison on the registered account.
                            if (string.IsNullOrEmpty(account) || account.Equals(taskInfo.Account, StringComparison.CurrentCultureIgnoreCase))
                            {
                                tasks.Add(taskInfo);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        JetLogger.Instance.Log(() => "Unable to read task '" + name + "'.");
                        JetLogger.Instance.Log(ex);
                    }
                    finally
                    {
                        if (nativeTask != null)
                        {
                            Marshal.ReleaseComObject(nativeTask);
                        }
                    }
                }
            }
            finally
            {
                Marshal.ReleaseComObject(scheduler);
            }

            return tasks;
        }

        /// <summary>
        /// Removes the specified task
        /// </summary>
        /// <param name="task">Task to remove</param>
        public void Remove(TaskInfo task)
        {
            if (!GetTasks().Contains(task))
            {
                throw new ArgumentException(string.Format(StringResources.TaskDoesNotExistMessage, task.Name));
            }

            ITaskScheduler taskScheduler = new ComTaskScheduler();
            try
            {
                taskScheduler.Delete(task.Name);
            }
            catch (COMException e)
            {
                throw new BelroTiaException(string.Format(StringResources.TaskDeletionFailedMessage, task.Name, Environment.NewLine, e.Message), e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new BelroTiaException(string.Format(StringResources.TaskDeletionFailedMessage, task.Name, Environment.NewLine, e.Message), e);
            }
            finally
            {
                Marshal.ReleaseComObject(taskScheduler);
            }
        }

        /// <summary>
        /// Runs the specified task
        /// </summary>
        /// <param name="taskName">Task name</param>
        public void Run(string taskName)
        {
            // Runs the Outlook check before starting the task. If the user answers Yes, the run is
            // cancelled.
            if (!AssertEmailTaskIsSafeToRun(taskName))
            {
                return;
            }

            // Create the task scheduler object
            ITaskScheduler scheduler = new ComTaskScheduler();
            try
            {
                ITask task = GetTask(scheduler, taskName);

                if (task != null)
                {
                    try
                    {
                        //this throws if the task is disabled, which we don't care about
                        task.Run();
                    }
                    catch (COMException)
                    {
                    }

                    // Release task instance
                    Marshal.ReleaseComObject(task);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(scheduler);
            }
        }

        /// <summary>
        /// Sets the disabled value of the specified task
        /// </summary>
        /// <param name="taskName">Task name</param>
        /// <param name="disabled">Task disabled flag</param>
        public void SetDisabled(string taskName, bool disabled)
        {
            if (Environment.OSVersion.Version.Major > 5)
            {
                // Vista and up
                SetDisabledTaskScheduler20(taskName, disabled);
            }
            else
            {
                // XP and down
                SetDisabledTaskScheduler11(taskName, disabled);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Checks if email is enabled and offers user chance to cancel if Outlook is running
        /// </summary>
        /// <param name="taskName"></param>
        /// <returns></returns>
        private bool AssertEmailTaskIsSafeToRun(string taskName)
        {
            var taskInfo = GetTask(taskName);

            var command = new AutoPilotCommand(taskInfo.Parameters);

            // The check applies only to e-mail sent through the mail client, not through SMTP, and
            // only when a recipient list or range is set.
            if (command.EmailUsingSmtp == false && ((!string.IsNullOrEmpty(command.EmailList)) || (!string.IsNullOrEmpty(command.EmailRange))))
            {
                if (OutlookProcessExists())
                {
                    try
                    {
                        //try and see if we can get the COM object
                        Marshal.GetActiveObject(OutlookApplicationFullName);
                    }
                    catch
                    {
                        //we can't get the com object, and user doesn't care
                        if (JetMessageBoxNoHeader.Show(string.Format(StringResources.OutlookIsOpenMessageV2, ProductManager.Instance.Edition),
                                null,
                                JetDialogIcon.Error,
                                null,
                                null,
                                null,
                                JetDialogButtons.YesNo) == JetDialogResult.Yes)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns a collection of task names
        /// </summary>
        /// <param name="scheduler">Scheduler object</param>
        /// <returns>List of task names</returns>
        private List<string> GetTaskNames(ITaskScheduler scheduler)
        {
            var names = new List<string>();
            IEnumWorkItems vars;
            scheduler.Enum(out vars);

            try
            {
                while (true)
                {
                    IntPtr pointer;
                    UInt32 count;
                    // Fetches up to 1000 names per call. The loop stops on a failed HRESULT or
                    // when a batch comes back empty, so any number of tasks is read in batches.
                    int fetchResult = vars.Next(TasksToFetch, out pointer, out count);

                    if (fetchResult < 0 || count <= 0)
                    {
                        // Break if we fail to get the list or there are no more tasks
                        break;
                    }

                    try
                    {
                        // Convert the pointer to a string[]
                        names.AddRange(GetStringsFromPointer(pointer, (int)count));
                    }
                    finally
                    {
                        // Free the pointer
                        Marshal.FreeCoTaskMem(pointer);
                    }
                }
            }
            finally
            {
                Marshal.ReleaseComObject(vars);
            }

            return names;
        }

        /// <summary>
        /// Returns the string from the pointer
        /// </summary>
        /// <param name="pointer">Pointer to read from</param>
        /// <returns>String from pointer</returns>
        private string GetStringFromPointer(IntPtr pointer)
        {
            return Marshal.PtrToStringUni(pointer);
        }

        /// <summary>
        /// Converts a memory location to a list of strings by reading count string pointers
        /// </summary>
        /// <param name="pointer">Starting memory location</param>
        /// <param name="count">Number of string pointers</param>
        /// <returns>List of strings</returns>
        private List<string> GetStringsFromPointer(IntPtr pointer, int count)
        {
            var names = new List<string>();

            while (count > 0)
            {
                count--;
                // Reads the string pointers from the last one back to the first, so names come out
                // in reverse order. GetTasks sorts them afterwards, so the order does not matter
                // there. Each string is freed as soon as it is copied.
                var stringPointer = Marshal.ReadIntPtr(pointer, count * IntPtr.Size);

                try
                {
                    names.Add(GetStringFromPointer(stringPointer));
                }
                finally
                {
                    Marshal.FreeCoTaskMem(stringPointer);
                }
            }

            return names;
        }

        /// <summary>
        /// Creates a scheduled task of the specified name
        /// </summary>
        /// <param name="name">Task name</param>
        /// <returns>New task instance</returns>
        private ITask CreateTask(ITaskScheduler scheduler, string name)
        {
            var iTaskGuid = Guids.ITaskGuid;

            var taskGuid = Guids.TaskGuid;

            // Rejects path and wildcard characters, plus '.', before the work item is created,
            // because the name becomes a file name.
            if (name.Any(c => { return IllegalNameCharacters.Contains(c); }))
                throw new BelroTiaException(StringResources.TaskCreationInvalidCharacterMessage);

            object task;
            scheduler.NewWorkItem(name, ref taskGuid, ref iTaskGuid, out task);

            return (ITask)task;
        }

        /// <summary>
        /// Saves the specified task
        /// </summary>
        /// <param name="task">Task to save</param>
        private void SaveTask(ITask task)
        {
            ((System.Runtime.InteropServices.ComTypes.IPersistFile)task).Save(null, false);
        }

        /// <summary>
        /// Sets the task's account credentials
        /// </summary>
        /// <param name="task">Task on which to update account</param>
        /// <param name="username">User name in account</param>
        /// <param name="password">Password in account</param>
        private void SetAccount(ITask task, string username, string password)
        {
            // The password is copied to unmanaged memory for the call, and this code never frees
            // that copy.
            task.SetAccountInformation(username, Marshal.StringToHGlobalUni(password));
        }

        /// <summary>
        /// Sets the disabled flag on the specified task using the TaskScheduler command-line utilities
        /// </summary>
        /// <param name="taskName">Task name</param>
        /// <param name="disabled">Task disabled flag</param>
        private void SetDisabledTaskScheduler20(string taskName, bool disabled)
        {
            // Set the enable/disable parameter
            string enableDisable = disabled ? "/DISABLE" : "/ENABLE";

            // Determine arguments
            string fileName = string.Format("\"{0}\\{1}\"", Environment.SystemDirectory, TaskSchedulerCommandLineUtility);
            string arguments = string.Format("/TN {0} /CHANGE {1}", taskName.Quote("\""), enableDisable);

            // Disable the task
            Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            });
        }

        /// <summary>
        /// Sets the disabled flag on the specified task
        /// </summary>
        /// <param name="taskName">Task name</param>
        /// <param name="disabled">Task disabled flag</param>
        private void SetDisabledTaskScheduler11(string taskName, bool disabled)
        {
            ITaskScheduler scheduler = new ComTaskScheduler();

            try
            {
                ITask task = null;

                try
                {
                    task = GetTask(scheduler, taskName);

                    // Get the task flags
                    uint flags;
                    // On this branch a null task from GetTask throws here. The finally blocks
                    // still release the scheduler.
                    task.GetFlags(out flags);

                    // Flag as disabled if need be
                    var taskFlags = (TaskFlags)flags;

                    if (disabled)
                    {
                        taskFlags |= TaskFlags.Disabled;
                    }
                    else if ((taskFlags & TaskFlags.Disabled) != 0)
                    {
                        taskFlags ^= TaskFlags.Disabled;
                    }

                    // Save the flags back to the task
                    task.SetFlags((uint)taskFlags);

                    // Save the changes to the task
                    SaveTask(task);
                }
                finally
                {
                    if (task != null)
                    {
                        Marshal.ReleaseComObject(task);
                    }
                }
            }
            finally
            {
                Marshal.ReleaseComObject(scheduler);
            }
        }

        /// <summary>
        /// Ends the specified task by
        /// </summary>
        /// <param name="taskName">Task name</param>
        private void EndTaskTaskScheduler11(string taskName)
        {
            ITaskScheduler scheduler = new ComTaskScheduler();
            try
            {
                ITask task = GetTask(scheduler, taskName);

                if (task != null)
                {
                    try
                    {
                        task.Terminate();
                    }
                    catch (COMException e)
                    {
                    }

                    Marshal.ReleaseComObject(task);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(scheduler);
            }
        }

        private void EndTaskScheduler20(string taskName)
        {
            string fileName = string.Format("\"{0}\\{1}\"", Environment.SystemDirectory, TaskSchedulerCommandLineUtility);
            string arguments = string.Format("/TN {0} /END", taskName.Quote("\""));

            // Starts schtasks without waiting, so the task may still be running when this method
            // returns.
            Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            });
        }

        /// <summary>
        /// Returns the task specified
        /// </summary>
        /// <param name="scheduler">Scheduler object</param>
        /// <param name="name">Task name</param>
        /// <returns>Task object</returns>
        private ITask GetTask(ITaskScheduler scheduler, string name)
        {
            ITask task = null;

            try
            {
                // Get the interface of a task
                var iTaskGuid = Guids.ITaskGuid;
                object gg;
                scheduler.Activate(name, ref iTaskGuid, out gg);
                task = (ITask)gg;
            }
            catch (Exception ex)
            {
                ErrorHandler.Handle(ex);
            }

            return task;
        }

        /// <summary>
        /// Determines if the specified task is a BelroTia scheduled task
        /// </summary>
        /// <param name="task">Task object</param>
        /// <returns>Returns true if the task is a BelroTia task, otherwise false</returns>
        private bool IsBelroTiaTask(ITask task)
        {
            string applicationName;
            var pointer = IntPtr.Zero;

            try
            {
                task.GetApplicationName(out pointer);
                applicationName = GetStringFromPointer(pointer);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pointer);
            }

            // Get the last portion of the path and see if it is the expected AutoPilot exe name
            return Path.GetFileName(applicationName).Equals("AutoPilot.exe", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Builds the task from the task object
        /// </summary>
        /// <param name="task">Task object to load data from</param>
        /// <returns>Loaded TaskInfo object</returns>
        private TaskInfo BuildTask(ITask task, string name)
        {
            TaskInfo taskInfo = new TaskInfo(name)
            {
                Creator = GetCreator(task),
                NextRunTime = GetNextRunTime(task),
                LastRunTime = GetLastRunTime(task),
                Status = GetStatus(task),
                Parameters = GetParameters(task),
                Account = GetUsername(task),
                Schedule = GetTriggerString(task),
                TriggerInfo = GetTriggerInfo(task),
                Disabled = GetDisabled(task),
                LastTaskResultCode = 0
            };

            DateTime lastRunTime;
            DateTime nextRunTime;
            TaskStatus taskStatus;
            bool runLoggedOff;
            int lastTaskResultCode;

            if (TryGetTaskV2Info(name, out lastRunTime, out nextRunTime, out taskStatus, out runLoggedOff, out lastTaskResultCode))
            {
                taskInfo.LastRunTime = lastRunTime;
                taskInfo.NextRunTime = nextRunTime;

                // A NotScheduled status from the V1 interface wins over the V2 state. Without this
                // check, a task with no trigger would show as Ready.
                if (taskInfo.Status != TaskStatus.NotScheduled)
                {
                    taskInfo.Status = taskStatus;
                }

                taskInfo.LastTaskResultCode = lastTaskResultCode;
            }

            // Some scheduler versions report "never run" as year 1 or as 30 Dec 1899, the OLE
            // automation zero date. Both are folded into DateTime.MinValue so callers only need to
            // check for one sentinel.
            if (taskInfo.LastRunTime == new DateTime(1, 1, 1) || taskInfo.LastRunTime == new DateTime(1899, 12, 30))
            {
                taskInfo.LastRunTime = DateTime.MinValue;
            }

            // When TryGetTaskV2Info returns false, its out value is false. A task the V2 API
            // cannot find is therefore always reported as not running logged off.
            taskInfo.RunLoggedOff = runLoggedOff;

            return taskInfo;
        }

        /// <summary>
        /// Returns if a task is disabled
        /// </summary>
        /// <param name="task">Task to operate on</param>
        /// <returns>Returns true if the task is disabled, otherwise false</returns>
        private bool GetDisabled(ITask task)
        {
            uint flags;
            task.GetFlags(out flags);

            return (flags & (uint)TaskFlags.Disabled) != 0;
        }

        /// <summary>
        /// Calls the Windows Task Scheduler API's to set the provided trigger information on the task
        /// The data is made into Windows structures to be passed in
        /// </summary>
        /// <param name="task"></param>
        /// <param name="triggerInfo"></param>
        private void CreateTaskTrigger(ITask task, TaskTriggerInfo triggerInfo)
        {
            ITaskTrigger trigger = null;

            try
            {
                ushort index;
                task.CreateTrigger(out index, out trigger);

                // Create a trigger structure
                ComTaskTrigger comTrigger = new ComTaskTrigger();
                // TriggerSize must hold the struct size before the trigger is set or read, because
                // the API uses it to check the structure version.
                comTrigger.TriggerSize = (ushort)Marshal.SizeOf(comTrigger);

                SetComTriggerProperties(ref comTrigger, triggerInfo, task);

                trigger.SetTrigger(ref comTrigger);
            }
            finally
            {
                // Release runs even when CreateTrigger failed. With a null trigger,
                // ReleaseComObject throws from this finally block.
                Marshal.ReleaseComObject(trigger);
            }
        }

        /// <summary>
        /// Returns the trigger info objects from the task
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        private TaskTriggerInfo GetTriggerInfo(ITask task)
        {
            TaskTriggerInfo triggerInfo = null;

            ushort triggerCount;
            // A failed count read is treated as no triggers, so the result is null instead of an
            // error.
            try
            {
                task.GetTriggerCount(out triggerCount);
            }
            catch
            {
                triggerCount = 0;
            }

            if (triggerCount > 0)
            {
                ITaskTrigger trigger = null;

                try
                {
                    task.GetTrigger(FirstTriggerIndex, out trigger);

                    ComTaskTrigger comTrigger = new ComTaskTrigger();
                    comTrigger.TriggerSize = (ushort)Marshal.SizeOf(comTrigger);

                    trigger.GetTrigger(ref comTrigger);

                    triggerInfo = SetTriggerInfoProperties(comTrigger, task);
                }
                finally
                {
                    Marshal.ReleaseComObject(trigger);
                }
            }

            return triggerInfo;
        }

        /// <summary>
        /// Sets the ComTaskTrigger properties
        /// </summary>
        /// <param name="comTrigger"></param>
        /// <param name="triggerInfo"></param>
        /// <param name="task"></param>
        private void SetComTriggerProperties(ref ComTaskTrigger comTrigger, TaskTriggerInfo triggerInfo, ITask task)
        {
            comTrigger.Type = triggerInfo.Type;

            comTrigger.BeginYear = (ushort)triggerInfo.StartDateTime.Year;
            comTrigger.BeginMonth = (ushort)triggerInfo.StartDateTime.Month;
            comTrigger.BeginDay = (ushort)triggerInfo.StartDateTime.Day;

            // Start Time
            comTrigger.StartHour = (ushort)triggerInfo.StartDateTime.Hour;
            comTrigger.StartMinute = (ushort)triggerInfo.StartDateTime.Minute;

            SetComTriggerData(ref comTrigger, triggerInfo);

            // The idle wait is set on the task itself, not on the trigger. The deadline is always
            // 0 here.
            task.SetIdleWait((ushort)triggerInfo.IdleMinutes, 0);
        }

        /// <summary>
        /// Sets the trigger data selectively as indicated by the TriggerType
        /// </summary>
        /// <param name="comTrigger"></param>
        /// <param name="triggerInfo"></param>
        private void SetComTriggerData(ref ComTaskTrigger comTrigger, TaskTriggerInfo triggerInfo)
        {
            switch (triggerInfo.Type)
            {
                case TriggerType.RunDaily:
                    comTrigger.Data.Daily.DaysInterval = (ushort)triggerInfo.DaysInterval;
                    break;

                case TriggerType.RunWeekly:
                    comTrigger.Data.Weekly.WeeksInterval = (ushort)triggerInfo.WeeksInterval;
                    // Casting through short keeps the bit pattern of the flag enum when it is
                    // narrowed to the ushort field.
                    comTrigger.Data.Weekly.WeekDays = (ushort)(short)triggerInfo.WeekDays.Days;
                    break;

                case TriggerType.RunMonthly:
                    comTrigger.Data.MonthlyDate.Days = triggerInfo.MonthDays.Days;
                    comTrigger.Data.MonthlyDate.Months = (ushort)(short)triggerInfo.Months.Months;
                    break;

                case TriggerType.RunMonthlyDOW:
                    comTrigger.Data.MonthlyDOW.Months = (ushort)(short)triggerInfo.Months.Months;
                    comTrigger.Data.MonthlyDOW.WeekDays = (ushort)(short)triggerInfo.WeekDays.Days;
                    comTrigger.Data.MonthlyDOW.WeekOfTheMonth = (ushort)(short)triggerInfo.Weeks;
                    break;
            }
        }

        /// <summary>
        /// Sets the TriggerInfo properties from the ComTaskTrigger
        /// </summary>
        /// <param name="comTrigger"></param>
        /// <param name="task"></param>
        /// <returns></returns>
        private TaskTriggerInfo SetTriggerInfoProperties(ComTaskTrigger comTrigger, ITask task)
        {
            TaskTriggerInfo triggerInfo = new TaskTriggerInfo();

            triggerInfo.Type = comTrigger.Type;

            DateTime startDateTime = new DateTime(comTrigger.BeginYear,
                comTrigger.BeginMonth,
                comTrigger.BeginDay,
                comTrigger.StartHour,
                comTrigger.StartMinute,
                0,
                DateTimeKind.Unspecified);

            triggerInfo.StartDateTime = startDateTime;

            ushort idleWaitMinutes;

            try
            {
                ushort deadlineMinutes;
                task.GetIdleWait(out idleWaitMinutes, out deadlineMinutes);
            }
            catch (COMException e)
            {
                idleWaitMinutes = 0;
            }
            triggerInfo.IdleMinutes = idleWaitMinutes;

            SetTriggerInfoData(triggerInfo, comTrigger);

            return triggerInfo;
        }

        /// <summary>
        /// Sets the forward-facing trigger info data
        /// </summary>
        /// <param name="triggerInfo"></param>
        /// <param name="comTrigger"></param>
        private void SetTriggerInfoData(TaskTriggerInfo triggerInfo, ComTaskTrigger comTrigger)
        {
            switch (triggerInfo.Type)
            {
                case TriggerType.RunDaily:
                    triggerInfo.DaysInterval = comTrigger.Data.Daily.DaysInterval;
                    break;

                case TriggerType.RunWeekly:
                    triggerInfo.WeeksInterval = comTrigger.Data.Weekly.WeeksInterval;
                    triggerInfo.WeekDays = new WeekDayCollection((WeekDays)(short)comTrigger.Data.Weekly.WeekDays);
                    break;

                case TriggerType.RunMonthly:
                    triggerInfo.MonthDays = new MonthDaysCollection(comTrigger.Data.MonthlyDate.Days);
                    triggerInfo.Months = new MonthCollection((Months)(short)comTrigger.Data.MonthlyDate.Months);
                    break;

                case TriggerType.RunMonthlyDOW:
                    triggerInfo.Months = new MonthCollection((Months)(short)comTrigger.Data.MonthlyDOW.Months);
                    triggerInfo.WeekDays = new WeekDayCollection((WeekDays)(short)comTrigger.Data.MonthlyDOW.WeekDays);
                    triggerInfo.Weeks = (WeeksOfTheMonth)(short)comTrigger.Data.MonthlyDOW.WeekOfTheMonth;
                    break;
            }
        }

        /// <summary>
        /// Returns the trigger string from the task
        /// </summary>
        /// <param name="task">Task to get data from</param>
        /// <returns>Trigger string</returns>
        private string GetTriggerString(ITask task)
        {
            var triggerString = string.Empty;
            var pointer = IntPtr.Zero;

            try
            {
                // Get the trigger
                ushort triggerCount;
                task.GetTriggerCount(out triggerCount);
                if (triggerCount > 0)
                {
                    // Make the call
                    task.GetTriggerString(FirstTriggerIndex, out pointer);
                    triggerString = GetStringFromPointer(pointer);
                }
            }
            finally
            {
                // Release memory location
                Marshal.FreeCoTaskMem(pointer);
            }

            return triggerString;
        }

        /// <summary>
        /// Returns the user name as registered with the task
        /// </summary>
        /// <param name="task">Task to get data from</param>
        /// <returns>Username string</returns>
        private string GetUsername(ITask task)
        {
            var username = string.Empty;
            var pointer = IntPtr.Zero;

            try
            {
                task.GetAccountInformation(out pointer);
                username = GetStringFromPointer(pointer);
            }
            catch (COMException)
            {
                //happens when current user is different than the username specified when scehduled
            }
            finally
            {
                Marshal.FreeCoTaskMem(pointer);
            }

            return username;
        }

        /// <summary>
        /// Returns the command line arguments as registered with the task
        /// </summary>
        /// <param name="task">Task to get data from</param>
        /// <returns>Command line arguments</returns>
        private string GetParameters(ITask task)
        {
            var pointer = IntPtr.Zero;

            try
            {
                task.GetParameters(out pointer);
                return GetStringFromPointer(pointer);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pointer);
            }
        }

        /// <summary>
        /// Gets the creator of the task
        /// </summary>
        /// <param name="task">Task to get data from</param>
        /// <returns>Creator string</returns>
        private string GetCreator(ITask task)
        {
            var pointer = IntPtr.Zero;

            try
            {
                task.GetCreator(out pointer);
                return GetStringFromPointer(pointer);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pointer);
            }
        }

        /// <summary>
        /// Returns the date and time of the last run
        /// </summary>
        /// <param name="task">Task to get data from</param>
        /// <returns>Date/Time of the last run</returns>
        private DateTime GetLastRunTime(ITask task)
        {
            var time = new SystemTime();

            task.GetMostRecentRunTime(ref time);

            return SystemTimeToDateTime(time);
        }

        /// <summary>
        /// Returns the date and time of the next run
        /// </summary>
        /// <param name="task">Task to get data from</param>
        /// <returns>Date/Time of the next run</returns>
        private DateTime GetNextRunTime(ITask task)
        {
            var time = new SystemTime();

            task.GetNextRunTime(ref time);

            return SystemTimeToDateTime(time);
        }

        /// <summary>
        /// Converts a SystemTime into a DateTime
        /// </summary>
        /// <param name="time">SystemTime object</param>
        /// <returns>DateTime object</returns>
        private DateTime SystemTimeToDateTime(SystemTime time)
        {
            // An all-zero SYSTEMTIME means the time is not set and maps to DateTime.MinValue. Any
            // other value must form a valid date, or the DateTime constructor throws.
            if (time.Year != 0 || time.Month != 0 || time.Day != 0
                || time.Hour != 0 || time.Minute != 0 || time.Second != 0)
            {
                return new DateTime(time.Year,
                                                time.Month,
                                                time.Day,
                                                time.Hour,
                                                time.Minute,
                                                time.Second,
                                                DateTimeKind.Unspecified);
            }
            else
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Returns the status of the task
        /// </summary>
        /// <param name="task">Task to get data from</param>
        /// <returns>Task status enum</returns>
        private TaskStatus GetStatus(ITask task)
        {
            int status;
            task.GetStatus(out status);
            return (TaskStatus)status;
        }

        private void RunSchedulerElevation(string taskName, string account, string password)
        {
            //start elevation checker
            string filePath = Assembly.GetExecutingAssembly().Location; // location where scheduler is running from
            filePath = Path.GetDirectoryName(filePath);
            // The executable is expected in the same folder as this assembly.
            filePath = Path.Combine(filePath, "Telrirex.Scheduler.Elevation.exe"); // FYI name must match config file name

            // Account and password are encrypted before being passed on the command line to the
            // elevation process, which receives them in that encrypted form.
            account = account.Encrypt();
            password = password.Encrypt();

            var parameters = taskName.Quote("\"") + " " + account + " " + password;

            Process.Start(new ProcessStartInfo(filePath, parameters) { CreateNoWindow = true });
        }

        /// <summary>
        /// Overlays V2 scheduler data onto a task read through V1. It returns false only when the
        /// task is missing from the root folder; every out value then keeps its default.
        /// </summary>
        private bool TryGetTaskV2Info(string taskName, out DateTime lastRunTime, out DateTime nextRunTime, out TaskStatus status, out bool runLoggedOff, out int lastTaskResultCode)
        {
            lastRunTime = DateTime.MinValue;
            nextRunTime = DateTime.MinValue;
            status = TaskStatus.Ready;
            runLoggedOff = false;
            lastTaskResultCode = 0;

            var taskService = new TaskSchedulerClass();

            ITaskFolder taskFolder = null;
            IRegisteredTask task = null;
            ITaskDefinition definition = null;
            ITriggerCollection triggers = null;
            ITrigger trigger = null;
            IPrincipal principal = null;

            try
            {
                taskService.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                taskFolder = taskService.GetFolder("\\");

                try
                {
                    // The V1 enumeration may return names with a file extension (for example
                    // "Daily.job"), while the V2 folder expects the bare name ("Daily").
                    task = taskFolder.GetTask(Path.GetFileNameWithoutExtension(taskName));
                }
                catch (FileNotFoundException e)
                {
                    return false;
                }

                definition = task.Definition;
                triggers = definition.Triggers;

                if (triggers.Count > 0)
                {
                    // The V2 trigger collection is 1-based, so index 1 is the first trigger. That
                    // matches FirstTriggerIndex = 0 on the V1 side.
                    trigger = triggers[1];
                }

                principal = definition.Principal;

                // The state has to be read before LastRunTime. A task counts as Running only while
                // it is actually executing, so the status can be Running only if this call happens
                // during the run.
                status = GetTaskStatus(task); // GetTaskStatus needs to be called before LastRunTime - Per the API - Catch-22 as the task must be running to get 'running' state!
                lastTaskResultCode = task.LastTaskResult;

                // 267011 is a task result code that gets special treatment here: when it is the
                // last result, LastRunTime is not read and stays DateTime.MinValue, so no last-run
                // time is shown.
                if (task.LastTaskResult != 267011)
                {
                    lastRunTime = task.LastRunTime;
                }

                if (trigger != null)
                {
                    // NextRunTime is taken only for calendar triggers. For any other trigger type
                    // the value stays DateTime.MinValue, even when the scheduler has one.
                    if (trigger.Type == TaskTriggerType.Daily ||
                        trigger.Type == TaskTriggerType.Weekly ||
                        trigger.Type == TaskTriggerType.Monthly ||
                        trigger.Type == TaskTriggerType.MonthlyDOW)
                    {
                        nextRunTime = task.NextRunTime;
                    }
                }

                // A task counts as running logged off only when its logon type is
                // InteractiveTokenOrPassword. Every other logon type gives false.
                runLoggedOff = principal.LogonType == TaskLogonType.InteractiveTokenOrPassword;
            }
            finally
            {
                Marshal.ReleaseComObject(taskService);

                if (taskFolder != null)
                {
                    Marshal.ReleaseComObject(taskFolder);
                }
                if (task != null)
                {
                    Marshal.ReleaseComObject(task);
                }
                if (definition != null)
                {
                    Marshal.ReleaseComObject(definition);
                }
                if (triggers != null)
                {
                    Marshal.ReleaseComObject(triggers);
                }
                if (trigger != null)
                {
                    Marshal.ReleaseComObject(trigger);
                }
                if (principal != null)
                {
                    Marshal.ReleaseComObject(principal);
                }
            }

            return true;
        }

        private TaskStatus GetTaskStatus(IRegisteredTask task)
        {
            switch (task.State)
            {
                case Telrirex.Scheduler.Interop.V2.TaskState.Ready:
                    //if result other than success
                    if (task.LastTaskResult != 0)
                    {
                        return TaskStatus.NeverRun;
                    }
                    return TaskStatus.Ready;

                case Telrirex.Scheduler.Interop.V2.TaskState.Queued:
                case Telrirex.Scheduler.Interop.V2.TaskState.Running:
                    return TaskStatus.Running;

                case Telrirex.Scheduler.Interop.V2.TaskState.Disabled:
                    return TaskStatus.Disabled;

                // Unknown and any unlisted state fall back to Ready rather than raising an error.
                case Telrirex.Scheduler.Interop.V2.TaskState.Unknown:
                default:
                    return TaskStatus.Ready;
            }
        }

        private bool OutlookProcessExists()
        {
            var processes = Process.GetProcessesByName(OutlookProcessName);

            return processes.Length > 0;
        }

        #endregion Private Methods
    }
}
