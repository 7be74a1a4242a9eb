/*
 * Describes one published version of a report: its id, version number, report id, publisher,
 * publish time, status, exception info, file extension, last run info, and a lazily created list
 * of options, for data-contract serialization. The constructor validates the three identifiers.
 * After construction only the Options list can change. Equals compares every value, checks the
 * publish time through DateUtility.CompareWithPrecision, and treats options as an unordered set.
 * GetHashCode mirrors it with XOR.
 */
using GartaDex;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "ReportVersion", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class ReportVersion : IExtensibleDataObject
    {
        #region Constructors
        /// <summary>
        /// The id and version must be positive and reportId must not be Guid.Empty; otherwise
        /// ArgumentOutOfRangeException names the bad parameter, so for example version 0 throws.
        /// Publisher, exception, file extension and run info may be null.
        /// </summary>
        public ReportVersion(long id, long version, Guid reportId, string publisher, DateTime publishTime,
            ReportVersionStatus status, ExceptionInfo exception, string fileExtension, ReportRunInfo lastRunInfo = null)
        {
            if (id <= 0)
                throw new ArgumentOutOfRangeException("id");
            if (version <= 0)
                throw new ArgumentOutOfRangeException("version");
            if (reportId.Equals(Guid.Empty))
                throw new ArgumentOutOfRangeException("reportId");

            Id = id;
            ReportId = reportId;
            Publisher = publisher;
            PublishTime = publishTime;
            Version = version;
            Status = status;
            Exception = exception;
            FileExtension = fileExtension;
            LastRunInfo = lastRunInfo;
        }
        #endregion

        #region Properties
        #region Public Properties
        [DataMember]
        public long Id { get; private set; }

        [DataMember]
        public Guid ReportId { get; private set; }

        [DataMember]
        public DateTime PublishTime { get; private set; }

        [DataMember]
        public string Publisher { get; private set; }

        [DataMember]
        public long Version { get; private set; }

        [DataMember]
        public ReportRunInfo LastRunInfo { get; private set; }

        /// <summary>
        /// Created on first read, so callers and Equals never see a null options list, even after
        /// deserialization.
        /// </summary>
        private Collection<ReportOption> myOptions;
        [DataMember]
        public Collection<ReportOption> Options
        {
            get
            {
                return myOptions ?? (myOptions = new Collection<ReportOption>());
            }
        }

        [DataMember]
        public ReportVersionStatus Status { get; private set; }

        [DataMember]
        public ExceptionInfo Exception { get; private set; }

        [DataMember]
        public string FileExtension { get; private set; }
        #endregion

        #region IExtensibleDataObject Members
        #region Public Properties
        /// <summary>
        /// This property is unused. It is included here only to satisfy the requirements of the IExtensibleDataObject interface.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
        #endregion
        #endregion
        #endregion

        #region Methods
        #region Public Methods
        /// <summary>
        /// Versions are equal only when their runtime types match exactly.
        /// </summary>
        public override bool Equals(Object obj)
        {
            // ReSharper disable ImplicitlyCapturedClosure
            if (obj == null || GetType() != obj.GetType()) return false;

            var other = (ReportVersion)obj;

            if (Id != other.Id) return false;
            if (Version != other.Version) return false;
            if (ReportId != other.ReportId) return false;
            if (Publisher != other.Publisher) return false;
            if (!DateUtility.CompareWithPrecision(PublishTime, other.PublishTime, 3)) return false;
            // Static object.Equals handles nulls: two null run infos are equal, one null makes the
            // versions unequal, and otherwise LastRunInfo.Equals decides.
            if (!Equals(LastRunInfo, other.LastRunInfo)) return false;
            if (Options.Count != other.Options.Count) return false;
            if (!Equals(Exception, other.Exception)) return false;

            if (Status != other.Status) return false;

            if (FileExtension != other.FileExtension) return false;

            // Option order is ignored. With the counts already equal, each option here must be
            // found in the other list.
            if (!Options.All(o => other.Options.Contains(o))) return false;

            return true;
            // ReSharper restore ImplicitlyCapturedClosure
        }
        #endregion
        #endregion
        #region Internal Methods
        /// <summary>
        /// Starts from the Id hash and XORs in each field. Null references add 0, and options are
        /// XORed in regardless of their order, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            var hashcode = Id.GetHashCode();

            hashcode ^= Version.GetHashCode();
            hashcode ^= ReportId.GetHashCode();
            hashcode ^= Publisher != null ? Publisher.GetHashCode() : 0;
            // The hash uses PublishTime only to the millisecond, matching the precision used by Equals.
            hashcode ^= (PublishTime.Ticks / TimeSpan.TicksPerMillisecond).GetHashCode();
            hashcode ^= LastRunInfo != null ? LastRunInfo.GetHashCode() : 0;
            hashcode ^= Exception != null ? Exception.GetHashCode() : 0;
            hashcode ^= Status.GetHashCode();
            hashcode ^= FileExtension != null ? FileExtension.GetHashCode() : 0;
            // ReSharper disable once ImplicitlyCapturedClosure
            Options.ForEach(o => hashcode ^= o.GetHashCode());
            return hashcode;
        }
        #endregion
    }
}
