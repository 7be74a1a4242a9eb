/*
 * Records one run of a report as a data contract: who ran it, when, for how long, its status, any
 * exception, and its options. The constructor requires a positive id and version, and the private
 * setters keep the values fixed after construction. NeverRun supplies one shared placeholder for
 * reports that have no run. Equality compares the time only to the millisecond and treats the
 * options as an unordered set. The hash adds the same parts together, so it stays consistent with
 * that equality.
 */
namespace Telrirex.Services.Shared.Models
    {
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using GartaDex;

    [Obfuscation(Exclude = true)]
    [DataContract(Name = "ReportRunInfo", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class ReportRunInfo : IExtensibleDataObject
    {
        private Collection<ReportOption> myOptions;

        [DataMember]
        public long Id { get; private set; }

        [DataMember]
        public long Version { get; private set; }

        [DataMember]
        public string User { get; private set; }

        [DataMember]
        public long? ScheduledTaskId { get; private set; }

        [DataMember]
        public ReportStatus Status { get; private set; }

        [DataMember]
        public DateTime Time { get; private set; }

        [DataMember]
        public long? Duration { get; private set; }

        [DataMember]
        public ExceptionInfo Exception { get; private set; }

        [DataMember]
        public bool Logged { get; private set; }

        [DataMember]
        public Collection<ReportOption> Options
        {
            // The collection is created lazily, because deserialization runs no constructor and
            // would otherwise leave it null.
            get { return myOptions ?? (myOptions = new Collection<ReportOption>()); }
        }

        /// <summary>
        /// This placeholder is built once, when the type is first initialized, with id 1 and
        /// version 1. Its date is fixed at that moment and is not refreshed later.
        /// </summary>
        private static readonly ReportRunInfo myNeverRunInfo = new ReportRunInfo(1, 1, string.Empty, null, ReportStatus.NeverRun, DateTime.UtcNow.Date, null, null, false, string.Empty);

        public static ReportRunInfo NeverRun
        {
            get { return myNeverRunInfo; }
        }

        [DataMember]
        public string ScheduledTaskName { get; private set;}

        public ExtensionDataObject ExtensionData { get; set; }

        public ReportRunInfo(long id, long version, string user,
            long? scheduledTaskId,
            ReportStatus status, DateTime time, long? duration, ExceptionInfo exception, bool logged, string scheduledTaskName)
        {
            // Zero and negative ids are rejected; the same rule applies to the version below.
            if (id <= 0)
            {
                throw new ArgumentOutOfRangeException("id");
            }

            if (version <= 0)
            {
                throw new ArgumentOutOfRangeException("version");
                }

            Id = id;
            Version = version;
            User = user;
            ScheduledTaskId = scheduledTaskId;
            Status = status;
            Time = time;
            Duration = duration;
            Exception = exception;
            Logged = logged;
            // A null name is stored as an empty string, so a null name and an empty one compare
            // equal.
            ScheduledTaskName = scheduledTaskName ?? string.Empty;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            var other = (ReportRunInfo)obj;

            if (Id != other.Id) return false;

            if (Version != other.Version) return false;

            if (User != other.User) return false;

            if (ScheduledTaskId != other.ScheduledTaskId) return false;

            if (Status != other.Status) return false;

            // The times are compared through DateUtility at millisecond precision, not by exact
            // ticks.
            if (!DateUtility.CompareWithPrecision(Time, other.Time,DateTimePrecision.Milliseconds) ) return false;

            if (Duration != other.Duration) return false;

            // The static object.Equals handles a null on either side before calling the instance
            // Equals.
            if (!Equals(Exception, other.Exception)) return false;

            if (Logged != other.Logged) return false;

            // Equal counts plus containment make the comparison ignore order, so [a, b] equals [b,
            // a]. Duplicates are not counted, so [a, a] and [a, b] also compare equal.
            if (Options.Count != other.Options.Count) return false;

            if (!Options.All(o => other.Options.Contains(o))) return false;

            if (ScheduledTaskName != other.ScheduledTaskName) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // The parts are combined by addition, which does not depend on order, so reordered
            // options give the same hash, in line with Equals.
            int hashcode = 0;
            hashcode += Id.GetHashCode();
            hashcode += Version.GetHashCode();
            hashcode += User != null ? User.GetHashCode() : 0;
            hashcode += ScheduledTaskId != null ? ScheduledTaskId.GetHashCode() : 0;
            hashcode += Status.GetHashCode();
            // The hash uses Time only to the millisecond, matching the precision used by Equals.
            hashcode += (Time.Ticks / TimeSpan.TicksPerMillisecond).GetHashCode();
            hashcode += Duration != null ? Duration.GetHashCode() : 0;
            hashcode += Exception != null ? Exception.GetHashCode() : 0;
            hashcode += Logged.GetHashCode();
            hashcode += ScheduledTaskName != null ? ScheduledTaskName.GetHashCode() : 0;
            Options.ForEach(o => hashcode += o.GetHashCode());
            return hashcode;
        }
    }
}
