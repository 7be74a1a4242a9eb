/*
 * Carries everything needed to upload a report: its id, target folder, name, description, template
 * bytes, upload type and source, and an optional data source and company. The constructor checks
 * the name, the ids and the template before assigning anything else. The properties remain
 * publicly settable, so those checks hold only at construction.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "ReportUploadContext", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class ReportUploadContext : IExtensibleDataObject
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid? ParentFolderId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public byte[] Template { get; set; }

        [DataMember]
        public ReportUploadType ReportUploadType { get; set; }

        [DataMember]
        public ReportUploadSource ReportUploadSource { get; set; }

        [DataMember]
        public long? DataSourceId { get; set; }

        [DataMember]
        public string Company { get; set; }

        public ReportUploadContext(ReportUploadSource reportUploadSource, Guid id, 
            Guid? parentFolderId, string name, string description, byte[] template, 
            ReportUploadType reportUploadType,
            long? dataSourceId = null, string company = null)
        {
            // A null, empty or whitespace-only name is rejected, with ArgumentNullException even
            // when the name is not null.
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException("name");
            if (id == Guid.Empty) throw new ArgumentOutOfRangeException("id");
            // A null parent folder is allowed; only an empty Guid is rejected.
            if (parentFolderId == Guid.Empty) throw new ArgumentOutOfRangeException("parentFolderId");
            ReportUploadSource = reportUploadSource;
            Id = id;
            ParentFolderId = parentFolderId;
            Name = name;
            // A null description is stored as an empty string.
            Description = description ?? string.Empty;
            // A null template throws, and no object is created; an empty array is accepted.
            Template = template ?? throw new ArgumentNullException("template");
            ReportUploadType = reportUploadType;
            DataSourceId = dataSourceId;
            Company = company;
        }

        /// <summary>
        /// Keeps members that this contract does not know, so they survive a
        /// deserialize-then-serialize round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
