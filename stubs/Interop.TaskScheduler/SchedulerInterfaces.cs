// Stands in for the Task Scheduler 1.0 interfaces, flags and trigger records (mstask) that the scheduler calls.
using System;
using System.Runtime.InteropServices;

namespace Telrirex.Scheduler.Interop.V1
{
    /// <summary>
    /// Task Scheduler 1.0 trigger types (TASK_TRIGGER_TYPE).
    /// </summary>
    public enum TriggerType
    {
        RunOnce = 0,
        RunDaily = 1,
        RunWeekly = 2,
        RunMonthly = 3,
        RunMonthlyDOW = 4,
        OnIdle = 5,
        OnSystemStart = 6,
        OnLogon = 7
    }

    /// <summary>
    /// Task flags (TASK_FLAG_*); the code sets 0x2000 (run only if logged on) as a raw value.
    /// </summary>
    [Flags]
    internal enum TaskFlags : uint
    {
        Interactive = 0x1,
        DeleteWhenDone = 0x2,
        Disabled = 0x4,
        StartOnlyIfIdle = 0x10,
        KillOnIdleEnd = 0x20,
        DontStartIfOnBatteries = 0x40,
        KillIfGoingOnBatteries = 0x80,
        RunOnlyIfDocked = 0x100,
        Hidden = 0x200,
        RunIfConnectedToInternet = 0x400,
        RestartOnIdleResume = 0x800,
        SystemRequired = 0x1000,
        RunOnlyIfLoggedOn = 0x2000
    }

    /// <summary>
    /// Task status codes (SCHED_S_TASK_*), as ITask.GetStatus returns them.
    /// </summary>
    public enum TaskStatus
    {
        Ready = 0x00041300,
        Running = 0x00041301,
        Disabled = 0x00041302,
        NeverRun = 0x00041303,
        NoMoreRuns = 0x00041304,
        NotScheduled = 0x00041305,
        Terminated = 0x00041306,
        NoValidTriggers = 0x00041307
    }

    public enum WeeksOfTheMonth
    {
        FirstWeek = 1,
        SecondWeek = 2,
        ThirdWeek = 3,
        FourthWeek = 4,
        LastWeek = 5
    }

    [Flags]
    public enum Months
    {
        January = 0x1,
        February = 0x2,
        March = 0x4,
        April = 0x8,
        May = 0x10,
        June = 0x20,
        July = 0x40,
        August = 0x80,
        September = 0x100,
        October = 0x200,
        November = 0x400,
        December = 0x800
    }

    [Flags]
    public enum WeekDays
    {
        Sunday = 0x1,
        Monday = 0x2,
        Tuesday = 0x4,
        Wednesday = 0x8,
        Thursday = 0x10,
        Friday = 0x20,
        Saturday = 0x40
    }

    internal struct Weekly
    {
        public ushort WeeksInterval;
        public ushort WeekDays;
    }

    internal struct MonthlyDate
    {
        public uint Days;
        public ushort Months;
    }

    internal struct MonthlyDOW
    {
        public ushort WeekOfTheMonth;
        public ushort WeekDays;
        public ushort Months;
    }

    /// <summary>
    /// The trigger data union (TRIGGER_TYPE_UNION); Type of the trigger says which member holds.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct TriggerTypeData
    {
        [FieldOffset(0)] public Daily Daily;
        [FieldOffset(0)] public Weekly Weekly;
        [FieldOffset(0)] public MonthlyDate MonthlyDate;
        [FieldOffset(0)] public MonthlyDOW MonthlyDOW;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct SystemTime
    {
        public ushort Year;
        public ushort Month;
        public ushort DayOfWeek;
        public ushort Day;
        public ushort Hour;
        public ushort Minute;
        public ushort Second;
        public ushort Milliseconds;
    }

    [Guid("148BD52A-A2AB-11CE-B11F-00AA00530503")]
    internal interface ITaskScheduler
    {
        void Enum(out IEnumWorkItems enumWorkItems);
        void Activate(string name, ref Guid riid, out object unknown);
        void Delete(string name);
        void NewWorkItem(string name, ref Guid clsid, ref Guid riid, out object unknown);
    }

    /// <summary>
    /// Only Next is declared; the Windows IEnumWorkItems also has Skip, Reset and Clone.
    /// </summary>
    [Guid("148BD528-A2AB-11CE-B11F-00AA00530503")]
    internal interface IEnumWorkItems
    {
        /// <summary>
        /// Returns 0 when count names were fetched, 1 when fewer were left.
        /// </summary>
        int Next(uint requested, out IntPtr names, out uint fetched);
    }

    /// <summary>
    /// The Windows ITaskTrigger also has GetTriggerString, which here is reached only through
    /// ITask.
    /// </summary>
    [Guid("148BD52B-A2AB-11CE-B11F-00AA00530503")]
    internal interface ITaskTrigger
    {
        void SetTrigger(ref ComTaskTrigger trigger);
        void GetTrigger(ref ComTaskTrigger trigger);
    }

    /// <summary>
    /// A plain .NET interface without ComImport that holds a subset of the Windows members, which
    /// Windows splits between IScheduledWorkItem and ITask and extends with more, such as
    /// SetWorkingDirectory and SetMaxRunTime.
    /// </summary>
    [Guid("148BD524-A2AB-11CE-B11F-00AA00530503")]
    internal interface ITask
    {
        void CreateTrigger(out ushort newTriggerIndex, out ITaskTrigger trigger);
        void GetTriggerCount(out ushort count);
        void GetTrigger(ushort triggerIndex, out ITaskTrigger trigger);
        void GetTriggerString(ushort triggerIndex, out IntPtr triggerString);
        void SetIdleWait(ushort idleMinutes, ushort deadlineMinutes);
        void GetIdleWait(out ushort idleMinutes, out ushort deadlineMinutes);
        void Run();
        void Terminate();
        void GetMostRecentRunTime(ref SystemTime lastRun);
        void GetNextRunTime(ref SystemTime nextRun);
        void GetStatus(out int status);
        void SetCreator(string creator);
        void GetCreator(out IntPtr creator);
        void SetFlags(uint flags);
        void GetFlags(out uint flags);
        void SetAccountInformation(string accountName, IntPtr password);
        void GetAccountInformation(out IntPtr accountName);
        void SetApplicationName(string applicationName);
        void GetApplicationName(out IntPtr applicationName);
        void SetParameters(string parameters);
        void GetParameters(out IntPtr parameters);
    }
}
