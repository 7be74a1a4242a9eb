namespace Telrirex.Services.Shared.Models
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Runtime.Serialization;
	using Quartz;
	using GartaDex;

	/// <summary>
	/// Abstract schedule base class with common properties
	/// </summary>
	[Obfuscation(Exclude = true)]
    [KnownType(typeof(WeeklySchedule))]
    [KnownType(typeof(DailySchedule))]
    [KnownType(typeof(MinutelySchedule))]
    [KnownType(typeof(HourlySchedule))]
    [KnownType(typeof(MonthlySchedule))]
    [KnownType(typeof(MonthlyRecurrence))]
    [DataContract(Name = "ScheduleBase", Namespace = DataContracts.SchemaNamespace)]
    public abstract class ScheduleBase : IExtensibleDataObject
    {
        /// <summary>
        /// A null field is sent as null over the wire, even though the getter never returns null.
        /// </summary>
        [DataMember]
        private DateTime? myStartTime;

		/// <summary>
		/// When the schedule will start or was done most recently. UTC time. 
		/// </summary>
		public DateTime? StartTime
        {
            // An unset start time reads as the current UTC time, so each read can give a new
            // value.
            get => myStartTime == null ? DateTime.UtcNow : myStartTime;
            // Stored values are always UTC, so subclasses may pass StartTime straight to
            // ConvertTimeFromUtc.
            set => myStartTime = value == null ? value : DateUtility.ConvertToUTC(value.Value);
        }

		/// <summary>
		/// Amount of time to recur the schedule on where the value is interpreted based on the sub class type, e.g. 1 = Hour, 15 = Minute, etc.
		/// </summary>
		[DataMember]
        public int RecurrenceInterval { get; set; }

        /// <summary>
        /// Produces a collection of next execution plan triggers for this schedule
        /// </summary>
        /// <param name="identitySeed">Seed to add to the trigger identity that forms the unique name for the trigger</param>
        /// <param name="timeZone">Time zone of the schedule</param>
        /// <returns>Collection of zero or more valid triggers</returns>
        public abstract ISet<ITrigger> GetTriggers(string identitySeed, TimeZoneInfo timeZone); 

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="startTime">Initial value for <see cref="StartTime" /></param>
		/// <param name="recurrenceInterval">Initial value for <see cref="RecurrenceInterval" /></param>
		protected ScheduleBase(DateTime? startTime, int recurrenceInterval)
		{
			// This goes through the setter so the constructor value is also turned into UTC.
			StartTime = startTime;
			RecurrenceInterval = recurrenceInterval;
		}

		/// <summary>
		/// Used by serialization framework
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }
	}
}
