// Stands in for the Windows Task Scheduler service: the tasks of the V1 and V2 stand-ins, kept as files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Telrirex.Scheduler.Interop.V1;
using InteropMarshal = System.Runtime.InteropServices.Marshal;

namespace Telrirex.Scheduler.Interop
{
    /// <summary>
    /// Stands in for the Windows Task Scheduler service, which these machines lack: the tasks that
    /// the V1 and V2 interfaces of this folder read and write are kept as files, one per task, in
    /// the user's local application data folder ("ScheduledTasks"), so that the scheduler and its
    /// elevation helper see the same tasks. No task is ever started on a schedule.
    /// </summary>
    internal static class TaskStore
    {
        internal const string JobExtension = ".job";

        /// <summary>
        /// Windows error codes the scheduler returns for a missing and an existing task.
        /// </summary>
        internal const int FileNotFound = unchecked((int)0x80070002);
        internal const int FileExists = unchecked((int)0x80070050);

        internal static string Folder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScheduledTasks"); }
        }

        internal static IEnumerable<string> Names()
        {
            return Directory.Exists(Folder)
                ? Directory.GetFiles(Folder, "*" + JobExtension).Select(Path.GetFileName).ToList()
                : new List<string>();
        }

        internal static bool Exists(string name)
        {
            return File.Exists(PathOf(name));
        }

        internal static StoredTask Load(string name)
        {
            if (!Exists(name))
            {
                throw new COMException("The task '" + name + "' does not exist.", FileNotFound);
            }

            var task = new StoredTask { Name = BareName(name) };
            foreach (var line in File.ReadAllLines(PathOf(name)))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                {
                    task.Set(line.Substring(0, separator), Uri.UnescapeDataString(line.Substring(separator + 1)));
                }
            }
            return task;
        }

        internal static void Save(StoredTask task)
        {
            // Written beside and then swapped in, so that another process never reads half a task.
            Directory.CreateDirectory(Folder);
            string path = PathOf(task.Name);
            string written = path + "." + Guid.NewGuid().ToString("N");
            File.WriteAllLines(written, task.Values().Select(pair => pair.Key + "=" + Uri.EscapeDataString(pair.Value ?? string.Empty)));
            if (File.Exists(path))
            {
                File.Replace(written, path, null);
            }
            else
            {
                File.Move(written, path);
            }
        }

        internal static void Delete(string name)
        {
            if (!Exists(name))
            {
                throw new COMException("The task '" + name + "' does not exist.", FileNotFound);
            }
            File.Delete(PathOf(name));
        }

        internal static string BareName(string name)
        {
            return name.EndsWith(JobExtension, StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - JobExtension.Length) : name;
        }

        private static string PathOf(string name)
        {
            return Path.Combine(Folder, BareName(name.TrimStart('\\')) + JobExtension);
        }
    }

    /// <summary>
    /// One stored task: what Task Scheduler 1.0 keeps in a .job file, plus the 2.0 principal.
    /// Passwords are not kept, only whether one was given.
    /// </summary>
    internal class StoredTask
    {
        /// <summary>
        /// Last result of a task that has not run yet (SCHED_S_TASK_HAS_NOT_RUN).
        /// </summary>
        internal const int HasNotRun = 0x00041303;

        public string Name;
        public string ApplicationName = string.Empty;
        public string Parameters = string.Empty;
        public string Creator = string.Empty;
        public string Account = string.Empty;
        public bool HasPassword;
        public uint Flags;
        public ushort IdleMinutes;
        public ComTaskTrigger? Trigger;
        public int RunLevel;
        public int LogonType;
        public DateTime? LastRunTime;
        public int LastResult = HasNotRun;

        public bool Disabled { get { return (Flags & (uint)TaskFlags.Disabled) != 0; } }

        internal IEnumerable<KeyValuePair<string, string>> Values()
        {
            yield return Pair("ApplicationName", ApplicationName);
            yield return Pair("Parameters", Parameters);
            yield return Pair("Creator", Creator);
            yield return Pair("Account", Account);
            yield return Pair("HasPassword", HasPassword.ToString());
            yield return Pair("Flags", Flags.ToString(CultureInfo.InvariantCulture));
            yield return Pair("IdleMinutes", IdleMinutes.ToString(CultureInfo.InvariantCulture));
            yield return Pair("Trigger", Trigger.HasValue ? Convert.ToBase64String(ToBytes(Trigger.Value)) : string.Empty);
            yield return Pair("RunLevel", RunLevel.ToString(CultureInfo.InvariantCulture));
            yield return Pair("LogonType", LogonType.ToString(CultureInfo.InvariantCulture));
            yield return Pair("LastRunTime", LastRunTime.HasValue ? LastRunTime.Value.ToString("o", CultureInfo.InvariantCulture) : string.Empty);
            yield return Pair("LastResult", LastResult.ToString(CultureInfo.InvariantCulture));
        }

        internal void Set(string key, string value)
        {
            switch (key)
            {
                case "ApplicationName": ApplicationName = value; break;
                case "Parameters": Parameters = value; break;
                case "Creator": Creator = value; break;
                case "Account": Account = value; break;
                case "HasPassword": HasPassword = bool.Parse(value); break;
                case "Flags": Flags = uint.Parse(value, CultureInfo.InvariantCulture); break;
                case "IdleMinutes": IdleMinutes = ushort.Parse(value, CultureInfo.InvariantCulture); break;
                case "Trigger": Trigger = value.Length == 0 ? (ComTaskTrigger?)null : FromBytes(Convert.FromBase64String(value)); break;
                case "RunLevel": RunLevel = int.Parse(value, CultureInfo.InvariantCulture); break;
                case "LogonType": LogonType = int.Parse(value, CultureInfo.InvariantCulture); break;
                case "LastRunTime": LastRunTime = value.Length == 0 ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); break;
                case "LastResult": LastResult = int.Parse(value, CultureInfo.InvariantCulture); break;
            }
        }

        /// <summary>
        /// The next time the trigger fires after now, found day by day over a year and a half from
        /// the start or today; null for an event trigger, a run-once time in the past or a disabled task.
        /// </summary>
        internal DateTime? NextRunTime()
        {
            if (!Trigger.HasValue || Disabled)
            {
                return null;
            }

            var trigger = Trigger.Value;
            var start = new DateTime(trigger.BeginYear, trigger.BeginMonth, trigger.BeginDay, trigger.StartHour, trigger.StartMinute, 0);
            var now = DateTime.Now;

            if (trigger.Type == TriggerType.RunOnce)
            {
                return start > now ? start : (DateTime?)null;
            }

            var first = start > now ? start : start.AddDays((now - start).Days);
            for (var day = first; day <= first.AddDays(550); day = day.AddDays(1))
            {
                if (day > now && FiresOn(trigger, start, day))
                {
                    return day;
                }
            }
            return null;
        }

        private static bool FiresOn(ComTaskTrigger trigger, DateTime start, DateTime day)
        {
            int dayBit = 1 << (int)day.DayOfWeek;
            int monthBit = 1 << (day.Month - 1);

            switch (trigger.Type)
            {
                case TriggerType.RunDaily:
                    return (day - start).Days % Math.Max((int)trigger.Data.Daily.DaysInterval, 1) == 0;
                case TriggerType.RunWeekly:
                    return ((day - start).Days / 7) % Math.Max((int)trigger.Data.Weekly.WeeksInterval, 1) == 0 && (trigger.Data.Weekly.WeekDays & dayBit) != 0;
                case TriggerType.RunMonthly:
                    return (trigger.Data.MonthlyDate.Months & monthBit) != 0 && (trigger.Data.MonthlyDate.Days & (1u << (day.Day - 1))) != 0;
                case TriggerType.RunMonthlyDOW:
                    int week = day.AddDays(7).Month != day.Month && trigger.Data.MonthlyDOW.WeekOfTheMonth == (ushort)WeeksOfTheMonth.LastWeek
                        ? (int)WeeksOfTheMonth.LastWeek
                        : (day.Day - 1) / 7 + 1;
                    return (trigger.Data.MonthlyDOW.Months & monthBit) != 0 && (trigger.Data.MonthlyDOW.WeekDays & dayBit) != 0 && week == trigger.Data.MonthlyDOW.WeekOfTheMonth;
                default:
                    return false;
            }
        }

        private static KeyValuePair<string, string> Pair(string key, string value)
        {
            return new KeyValuePair<string, string>(key, value);
        }

        private static byte[] ToBytes(ComTaskTrigger trigger)
        {
            var bytes = new byte[InteropMarshal.SizeOf(typeof(ComTaskTrigger))];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try { InteropMarshal.StructureToPtr(trigger, handle.AddrOfPinnedObject(), false); }
            finally { handle.Free(); }
            return bytes;
        }

        private static ComTaskTrigger FromBytes(byte[] bytes)
        {
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try { return (ComTaskTrigger)InteropMarshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(ComTaskTrigger)); }
            finally { handle.Free(); }
        }
    }

    /// <summary>
    /// Stands in for Marshal in this project: the scheduler objects of this folder are plain
    /// objects, not COM wrappers, so releasing one does nothing; everything else is Marshal's.
    /// </summary>
    internal static class ComMarshal
    {
        public static int ReleaseComObject(object o)
        {
            return o != null && !InteropMarshal.IsComObject(o) ? 0 : InteropMarshal.ReleaseComObject(o);
        }

        public static void FreeCoTaskMem(IntPtr ptr) => InteropMarshal.FreeCoTaskMem(ptr);

        public static Guid GenerateGuidForType(Type type) => InteropMarshal.GenerateGuidForType(type);

        public static object GetActiveObject(string progId) => InteropMarshal.GetActiveObject(progId);

        public static string PtrToStringUni(IntPtr ptr) => InteropMarshal.PtrToStringUni(ptr);

        public static IntPtr ReadIntPtr(IntPtr ptr, int offset) => InteropMarshal.ReadIntPtr(ptr, offset);

        public static int SizeOf(object structure) => InteropMarshal.SizeOf(structure);

        public static IntPtr StringToHGlobalUni(string s) => InteropMarshal.StringToHGlobalUni(s);
    }
}
