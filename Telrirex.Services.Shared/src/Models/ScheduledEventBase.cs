/*
 * Shared base for scheduled events. It stores the owner, run times and a recurrence schedule, and
 * derived types supply the trigger identity through TriggerId. The recurrence arrives as JSON plus
 * a RecurrenceType. GetRecurrence picks the concrete ScheduleBase type to parse it into and
 * converts its start time to UTC. Stored timestamps go through DateUtility.ConvertToUTC in the
 * constructor, and again after deserialization for values not marked UTC.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Services.Shared.Models
{
    [Obfuscation(Exclude = false)]
    [DataContract(Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3", Name = "ScheduledEventBase")]
    public abstract class ScheduledEventBase : IExtensibleDataObject
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public User Owner { get; set; }
        [DataMember]
        public bool IsEnabled { get; set; }
        [DataMember]
        public DateTime? LastRunTime { get; set; }
        [DataMember]
        public DateTime? NextRunTime { get; set; }
        [DataMember]
        public DateTime? LastUpdated { get; set; }
        [DataMember]
        public ScheduleBase Recurrence { get; set; }
        /// <summary>
        /// A plain string; nothing in this class turns it into a TimeZoneInfo.
        /// </summary>
        [DataMember]
        public string TimeZone { get; set; }
        [DataMember]
        public RecurrenceType RecurrenceType { get; set; }
        [DataMember]
        public ScheduledTaskErrorStatus ErrorStatus { get; set; }
        [DataMember]
        public string EmailSubject { get; set; }
        [DataMember]
        public string EmailBody { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Returns trigger identity key that quartz will use.
        /// </summary>
        public abstract string TriggerId { get; }

        #region Constructors

        /// <summary>
        /// Parses a recurrence only when both the type id and a non-empty JSON string are given.
        /// Otherwise Recurrence stays null and RecurrenceType keeps its default.
        /// </summary>
        protected ScheduledEventBase(
            string recurrence = null,
            int? recurrenceTypeId = null,
            DateTime? lastRunTime = null,
            DateTime? nextRunTime = null,
            DateTime? lastUpdated = null)
        {
            if (recurrenceTypeId != null && !string.IsNullOrEmpty(recurrence))
            {
                Recurrence = GetRecurrence((RecurrenceType)recurrenceTypeId, recurrence);
                RecurrenceType = (RecurrenceType)recurrenceTypeId;
            }
            // Each supplied timestamp is converted to UTC; null stays null.
            LastRunTime = lastRunTime.HasValue ? DateUtility.ConvertToUTC(lastRunTime.Value) : lastRunTime;
            NextRunTime = nextRunTime.HasValue ? DateUtility.ConvertToUTC(nextRunTime.Value) : nextRunTime;
            LastUpdated = lastUpdated.HasValue ? DateUtility.ConvertToUTC(lastUpdated.Value) : lastUpdated;
        }

        /// <summary>
        /// Runs after the serializer has filled the members. Any timestamp whose Kind is not Utc is
        /// converted, so local or unspecified values come out as UTC.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializing(StreamingContext context)
        {
            //Convert to utc for backwards compatibility in case value was serialized as local
            if (LastRunTime.HasValue && LastRunTime.Value.Kind != DateTimeKind.Utc)
            {
                LastRunTime = DateUtility.ConvertToUTC(LastRunTime.Value);
            }

            if (NextRunTime.HasValue && NextRunTime.Value.Kind != DateTimeKind.Utc)
            {
                NextRunTime = DateUtility.ConvertToUTC(NextRunTime.Value);
            }

            if (LastUpdated.HasValue && LastUpdated.Value.Kind != DateTimeKind.Utc)
            {
                LastUpdated = DateUtility.ConvertToUTC(LastUpdated.Value);
            }
        }

        /// <summary>
        /// Always serializes a DailySchedule holding only the start time and interval, then
        /// re-reads that JSON as the type chosen by recurrenceType. Every schedule type therefore
        /// gets the same two values, and GetRecurrence converts the start time to UTC.
        /// </summary>
        public void SetRecurrence(RecurrenceType recurrenceType, DateTime? startTime, int recurrenceInterval = 1)
        {
            string json = JsonUtility.ToJson(new DailySchedule(startTime, recurrenceInterval));
            Recurrence = GetRecurrence(recurrenceType, json);
            RecurrenceType = recurrenceType;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Deserializes the JSON into the concrete schedule matching recurrenceType. Types not
        /// listed fall back to DailySchedule.
        /// </summary>
        private static ScheduleBase GetRecurrence(RecurrenceType recurrenceType, string recurrence)
        {
            ScheduleBase schedule;
            switch (recurrenceType)
            {
                case RecurrenceType.Minutely:
                    schedule = JsonUtility.FromJson<MinutelySchedule>(recurrence);
                    break;
                case RecurrenceType.Hourly:
                    schedule = JsonUtility.FromJson<HourlySchedule>(recurrence);
                    break;
                case RecurrenceType.Daily:
                    schedule = JsonUtility.FromJson<DailySchedule>(recurrence);
                    break;
                case RecurrenceType.Weekly:
                    schedule = JsonUtility.FromJson<WeeklySchedule>(recurrence);
                    break;
                case RecurrenceType.Monthly:
                    // could be either MonthlySchedule or MonthlyRecurrence
                    var interval =
                        // first run of digits
                        new string(System.Linq.Enumerable.ToArray 
                        (
                            System.Linq.Enumerable.TakeWhile
                            (
                                System.Linq.Enumerable.SkipWhile(recurrence, c => !char.IsDigit(c)), 
                                c => char.IsDigit(c)
                                )
                            )
                        );

                    // The first digits anywhere in the JSON text decide. If that first run is
                    // exactly "0", the text parses as MonthlyRecurrence. A first run such as "12"
                    // or "00", or no digits at all, parses as MonthlySchedule.
                    if (interval == "0")
                    {
                        schedule = JsonUtility.FromJson<MonthlyRecurrence>(recurrence);
                    }
                    else
                    {
                        schedule = JsonUtility.FromJson<MonthlySchedule>(recurrence);
                    }
                    break;
                default:
                    schedule = JsonUtility.FromJson<DailySchedule>(recurrence);
                    break;
            }
            //convert StartTime to utc
            schedule.StartTime = schedule.StartTime.HasValue
                ? DateUtility.ConvertToUTC(schedule.StartTime.Value)
                : schedule.StartTime;
            return schedule;
        }

        #endregion
    }
}
