/*
 * Records one engine run: its kind, its duration, and whether it was cancelled or scheduled.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// Event used to record a Telrirex Engine run
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class RunEvent : EventModelBase, ISessionEvent
    {
        [DataMember]
        public byte Type { get; set; }

        [DataMember]
        public int RunDuration { get; set; }
        
        [DataMember]
        public bool Cancelled { get; set; }

        /// <summary>
        /// For a scheduled run, the logger blocks until the send finishes instead of returning at
        /// once.
        /// </summary>
        [DataMember]
        public bool Scheduled { get; set; }

        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// Passing runId to the base makes Id equal the run id. TelemetryManagerBase.Log uses that
        /// Id to find the function and exception data gathered for the run.
        /// </summary>
        public RunEvent(RunType type, int duration, bool cancelled, bool scheduled, Guid runId)
            : base(runId, EventType.Run)
        {
            Type = Convert.ToByte(type);
            RunDuration = duration;
            Cancelled = cancelled;
            Scheduled = scheduled;
        }
    }
}
