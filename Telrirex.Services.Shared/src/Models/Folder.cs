namespace Telrirex.Services.Shared.Models
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// A report folder with its loaded child folders and reports. ItemCount counts the direct
    /// children even when they are not loaded.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "Folder", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class Folder : IExtensibleDataObject
    {
        public Folder(Guid id, string name, Folder parentFolder = null, string folderPath = null)
        {
            Id = id;
            Name = name;
            ParentFolder = parentFolder;
            FolderPath = folderPath;
        }

        [DataMember]
        public Guid Id { get; private set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Folder ParentFolder { get; set; }

        [DataMember]
        public string FolderPath { get; set; }

        [DataMember]
        public bool IsRootFolder { get; set; }

        [DataMember]
        public int ItemCount { get; set; }

        /// <summary>
        /// The backing fields are serialized; the getters create an empty list when
        /// deserialization left them null.
        /// </summary>
        [DataMember]
        private List<Folder> myChildFolders;

        public List<Folder> ChildFolders => myChildFolders ?? (myChildFolders = new List<Folder>());

        [DataMember]
        private List<Report> myReports;

        public List<Report> Reports => myReports ?? (myReports = new List<Report>());

        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// Moves folders and reports under a new parent; a null parent id means the root.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "MoveItemContext", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    public class MoveItemContext : IExtensibleDataObject
    {
        [DataMember]
        public Guid? NewParentFolderId { get; set; }

        [DataMember]
        private List<Guid> myFolderIds;

        public List<Guid> FolderIds
        {
            get => myFolderIds ?? (myFolderIds = new List<Guid>());
            set => myFolderIds = value;
        }

        [DataMember]
        private List<Guid> myReportIds;

        public List<Guid> ReportIds
        {
            get => myReportIds ?? (myReportIds = new List<Guid>());
            set => myReportIds = value;
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// Limits ReadReports to reports whose current version is in one of the allowed statuses.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "ReadReportsFilter", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class ReadReportsFilter : IExtensibleDataObject
    {
        [DataMember]
        private List<ReportVersionStatus> myAllowedVersionStatuses;

        public List<ReportVersionStatus> AllowedVersionStatuses => myAllowedVersionStatuses ?? (myAllowedVersionStatuses = new List<ReportVersionStatus>());

        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// A user or group a report can be shared with, with whether it may use the report's data
    /// source and whether it owns the report.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "ReportSharingIdentity", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class ReportSharingIdentity(Identity identity, bool hasDataSourcePermissions, bool isOwner) : IExtensibleDataObject
    {
        [DataMember]
        public Identity Identity { get; private set; } = identity;

        [DataMember]
        public bool HasDataSourcePermissions { get; private set; } = hasDataSourcePermissions;

        [DataMember]
        public bool IsOwner { get; private set; } = isOwner;

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
