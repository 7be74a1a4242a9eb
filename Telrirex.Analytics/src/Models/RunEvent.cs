using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Analytics event model for Scheduled Runs (Interative SSR style refreshes are handled in RefreshEvent)
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class RunEvent : EventModelBase, ISessionEvent
    {
        /// <summary>
        /// Gets or sets the RunType representation for the type of the scheduled run
        /// </summary>
        [DataMember]
        public byte Type { get; set; }

        /// <summary>
        /// Gets or sets the duration of the scheduled run
        /// </summary>
        [DataMember]
        public int RunDuration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the run had to be cancelled
        /// </summary>
        [DataMember]
        public bool Cancelled { get; set; }

        /// <summary>
        /// Gets or sets the a value indicating whether this run was already scheduled or was an interactive operation
        /// </summary>
        [DataMember]
        public bool Scheduled { get; set; }

        /// <summary>
        /// Gets or sets the Guid for the user session
        /// </summary>
        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// A Analytics event (<see cref="EventModelBase"/>) that indicates a scheduled SSR style run (interactive SSR style refreshes are logged through RefreshEvents)
        /// </summary>
        /// <param name="type">Type of the scheduled run that just occured, such as XLSX, XLS, PDF, CSV, Etc...</param>
        /// <param name="duration">Duration of the scheduled run in whole milliseconds</param>
        /// <param name="cancelled">Whether or not the scheduled run had to be cancelled</param>
        /// <param name="scheduled">Whether or not the scheduled run is a saved schedule or was initiated interactive</param>
        /// <param name="runId">Guid to associate this run </param>
        public RunEvent(RunType type, int duration, bool cancelled, bool scheduled, Guid runId) : base(runId, EventType.Run)
        {
            // Convert.ToByte throws if the run type's numeric value exceeds a byte.
            Type = Convert.ToByte(type);
            // RunDuration is in whole milliseconds.
            RunDuration = duration;
            // Cancelled and Scheduled serialize as 0 or 1.
            Cancelled = cancelled;
            // When Scheduled is true the manager waits synchronously for the send to finish.
            Scheduled = scheduled;
        }
    }
}
