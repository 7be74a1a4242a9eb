// Stands in for the Task Scheduler 2.0 COM library (taskschd): the members the scheduler calls, over the files of TaskStore.
using System;
using System.IO;
using Telrirex.Scheduler.Interop.V1;

namespace Telrirex.Scheduler.Interop.V2
{
    public enum TaskRunLevel
    {
        LUA = 0,
        Highest = 1
    }

    [Flags]
    public enum TaskCreation
    {
        ValidateOnly = 0x1,
        Create = 0x2,
        Update = 0x4,
        CreateOrUpdate = 0x6,
        Disable = 0x8
    }

    public enum TaskLogonType
    {
        None = 0,
        Password = 1,
        S4U = 2,
        InteractiveToken = 3,
        Group = 4,
        ServiceAccount = 5,
        InteractiveTokenOrPassword = 6
    }

    public enum TaskTriggerType
    {
        Event = 0,
        Time = 1,
        Daily = 2,
        Weekly = 3,
        Monthly = 4,
        MonthlyDOW = 5,
        Idle = 6,
        Registration = 7,
        Boot = 8,
        Logon = 9,
        SessionStateChange = 11
    }

    public enum TaskState
    {
        Unknown = 0,
        Disabled = 1,
        Queued = 2,
        Ready = 3,
        Running = 4
    }

    internal interface ITaskFolder
    {
        IRegisteredTask GetTask(string path);
        IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, TaskCreation flags, object userId, object password, TaskLogonType logonType, object sddl);
    }

    internal interface IRegisteredTask
    {
        string Path { get; }
        ITaskDefinition Definition { get; }
        TaskState State { get; }
        int LastTaskResult { get; }
        DateTime LastRunTime { get; }
        DateTime NextRunTime { get; }
    }

    internal interface ITaskDefinition
    {
        IPrincipal Principal { get; }
        ITriggerCollection Triggers { get; }
    }

    internal interface IPrincipal
    {
        TaskRunLevel RunLevel { get; set; }
        TaskLogonType LogonType { get; set; }
    }

    internal interface ITriggerCollection
    {
        int Count { get; }
        /// <summary>
        /// One-based, as in the scheduler's collections.
        /// </summary>
        ITrigger this[int index] { get; }
    }

    internal interface ITrigger
    {
        TaskTriggerType Type { get; }
    }

    /// <summary>
    /// Stands in for the Task Scheduler 2.0 COM class (TaskScheduler), which these machines lack:
    /// the root folder holds the tasks of <see cref="TaskStore"/>, the same ones the 1.0
    /// interfaces read and write.
    /// </summary>
    internal class TaskSchedulerClass
    {
        /// <summary>
        /// Ignores every argument and connects to nothing, since the tasks are local files; Windows
        /// connects to the service, possibly on another computer.
        /// </summary>
        public void Connect(object serverName, object user, object domain, object password)
        {
        }

        public ITaskFolder GetFolder(string path)
        {
            // Only the root folder exists here; Windows also serves subfolders.
            if (path != "\\")
            {
                throw new FileNotFoundException("The folder does not exist.", path);
            }
            return new RootFolder();
        }

        private class RootFolder : ITaskFolder
        {
            /// <summary>
            /// A missing task throws FileNotFoundException, as the COM error maps to in .NET.
            /// </summary>
            public IRegisteredTask GetTask(string path)
            {
                if (!TaskStore.Exists(path))
                {
                    throw new FileNotFoundException("The task does not exist.", path);
                }
                return new RegisteredTask(TaskStore.Load(path));
            }

            /// <summary>
            /// Registers the definition under the given account; only updating an existing task is
            /// served (the scheduler creates tasks through the 1.0 interfaces).
            /// </summary>
            public IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, TaskCreation flags, object userId, object password, TaskLogonType logonType, object sddl)
            {
                // ValidateOnly and Disable have no effect here, so the task is always written,
                // whereas Windows registers nothing for ValidateOnly; sddl is ignored, and a
                // password is only noted as present.
                if ((flags & TaskCreation.Create) == 0 && !TaskStore.Exists(path))
                {
                    throw new FileNotFoundException("The task does not exist.", path);
                }
                if ((flags & (TaskCreation.Create | TaskCreation.Update)) == 0)
                {
                    throw new ArgumentException("Only creating or updating a task is served.", "flags");
                }

                var task = ((Definition)definition).Task;
                task.Name = TaskStore.BareName(path.TrimStart('\\'));
                if (userId is string account && account.Length > 0)
                {
                    task.Account = account;
                    task.HasPassword = password is string text && text.Length > 0;
                }
                task.LogonType = (int)logonType;
                TaskStore.Save(task);
                return new RegisteredTask(task);
            }
        }

        private class RegisteredTask : IRegisteredTask
        {
            private readonly StoredTask myTask;

            public RegisteredTask(StoredTask task)
            {
                myTask = task;
            }

            public string Path => "\\" + myTask.Name;

            /// <summary>
            /// A copy: changes reach the store only through RegisterTaskDefinition.
            /// </summary>
            public ITaskDefinition Definition => new Definition(TaskStore.Load(myTask.Name));

            /// <summary>
            /// Only Disabled or Ready; Windows also reports Queued and Running.
            /// </summary>
            public TaskState State => myTask.Disabled ? TaskState.Disabled : TaskState.Ready;

            public int LastTaskResult => myTask.LastResult;

            public DateTime LastRunTime => myTask.LastRunTime ?? DateTime.MinValue;

            public DateTime NextRunTime => myTask.NextRunTime() ?? DateTime.MinValue;
        }

        private class Definition : ITaskDefinition, IPrincipal, ITriggerCollection, ITrigger
        {
            public Definition(StoredTask task)
            {
                Task = task;
            }

            public StoredTask Task { get; }

            public IPrincipal Principal => this;

            public ITriggerCollection Triggers => this;

            public TaskRunLevel RunLevel
            {
                get { return (TaskRunLevel)Task.RunLevel; }
                set { Task.RunLevel = (int)value; }
            }

            public TaskLogonType LogonType
            {
                get { return (TaskLogonType)Task.LogonType; }
                set { Task.LogonType = (int)value; }
            }

            /// <summary>
            /// At most one trigger, unlike Windows, whose collection can hold many.
            /// </summary>
            public int Count => Task.Trigger.HasValue ? 1 : 0;

            public ITrigger this[int index]
            {
                get
                {
                    if (index != 1 || !Task.Trigger.HasValue)
                    {
                        throw new ArgumentOutOfRangeException("index");
                    }
                    return this;
                }
            }

            public TaskTriggerType Type
            {
                get
                {
                    switch (Task.Trigger.Value.Type)
                    {
                        case TriggerType.RunOnce: return TaskTriggerType.Time;
                        case TriggerType.RunDaily: return TaskTriggerType.Daily;
                        case TriggerType.RunWeekly: return TaskTriggerType.Weekly;
                        case TriggerType.RunMonthly: return TaskTriggerType.Monthly;
                        case TriggerType.RunMonthlyDOW: return TaskTriggerType.MonthlyDOW;
                        case TriggerType.OnIdle: return TaskTriggerType.Idle;
                        case TriggerType.OnSystemStart: return TaskTriggerType.Boot;
                        default: return TaskTriggerType.Logon;
                    }
                }
            }
        }
    }
}
