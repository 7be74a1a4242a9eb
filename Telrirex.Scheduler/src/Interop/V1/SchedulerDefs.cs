/*
 * Managed copies of native task-scheduler trigger data for interop.
 */
using System;
using System.Runtime.InteropServices;

namespace Telrirex.Scheduler.Interop.V1
{
    #region ComTaskTrigger struct

    // original information http://msdn.microsoft.com/library/default.asp?url=/library/en-us/mtaskref/mtasks/trigger_string_format.asp

    [StructLayout(LayoutKind.Sequential)]
    internal struct ComTaskTrigger
    {
        /// <summary>
        /// Sequential layout keeps fields in declaration order, so reordering, adding or resizing
        /// any field changes the memory layout that native code sees.
        /// </summary>
        public ushort TriggerSize;
        public ushort Reserved1;
        public ushort BeginYear;
        public ushort BeginMonth;
        public ushort BeginDay;
        public ushort EndYear;
        public ushort EndMonth;
        public ushort EndDay;
        public ushort StartHour;
        public ushort StartMinute;
        public uint MinutesDuration;
        public uint MinutesInterval;
        public uint Flags;
        public TriggerType Type;
        public TriggerTypeData Data;
        public ushort Reserved2;
        public ushort RandomMinutesInterval;
    }

    #endregion

    /// <summary>
    /// Holds the day interval of a daily trigger.
    /// </summary>
    internal struct Daily
    {
        public ushort DaysInterval;
    }
}
