/*
 * Holds a report's identity, descriptive text, data source, company, current version, owner,
 * folder placement, and sharing and access flags as a serializable data contract. The constructor
 * validates the required parts and ties the current version to the report id before storing
 * anything. Equals walks every field and compares text through the IsEquivalentTo extension. It
 * handles the nullable owner, company, folder id and folder path explicitly. GetHashCode XORs the
 * same fields.
 */
namespace Telrirex.Services.Shared.Models
{
    #region Using Directives

    using System;
    using System.Reflection;
    using System.Runtime.Serialization;
    using GartaDex;

    #endregion

    [Obfuscation(Exclude = true)]
    [DataContract(Name = "Report", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class Report : IExtensibleDataObject
    {
        /// <summary>
        /// The optional arguments default to no owner, no folder, no folder path, and all flags
        /// false.
        /// </summary>
        public Report(
            Guid id,
            string name,
            string description,
            long dataSourceId,
            string dataSourceName,
            string company,
            ReportVersion currentVersion,
            User owner = null,
            bool isGloballyShared = false,
            Guid? folderId = default(Guid?),
            bool isUserAuthorized = false,
            bool isUserOwner = false,
            string folderPath = null,
            bool isShared = false)
        {
            // All validation runs before any assignment, so a failing call throws before any field
            // is set.
            if (id.Equals(Guid.Empty))
            {
                throw new ArgumentOutOfRangeException("id");
            }

            // Name and data source name must be non-empty, while description and company may be
            // null or empty.
            if(string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if(string.IsNullOrEmpty(dataSourceName))
            {
                throw new ArgumentNullException("dataSourceName");
            }

            if (currentVersion == null)
            {
                throw new ArgumentNullException("currentVersion");
            }

            // A report with id A accepts only a version whose ReportId is also A; passing the
            // version of another report throws even though both ids are valid on their own.
            if (currentVersion.ReportId != id)
            {
                throw new ArgumentException("The report ID must match the report ID of the current version.");
            }

            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.DataSourceId = dataSourceId;
            this.DataSourceName = dataSourceName;
            this.Company = company;
            this.CurrentVersion = currentVersion;
            this.IsSharedGlobally = isGloballyShared;
            this.Owner = owner;
            this.FolderId = folderId;
            this.IsCurrentUserAuthorized = isUserAuthorized;
            this.IsCurrentUserOwner = isUserOwner;
            this.FolderPath = folderPath;
            this.IsShared = isShared;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (Report) obj;

            if (Id != other.Id)
            {
                return false;
            }

            if (!Name.IsEquivalentTo(other.Name))
            {
                return false;
            }

            if (!Description.IsEquivalentTo(other.Description))
            {
                return false;
            }

            if (DataSourceId != other.DataSourceId)
            {
                return false;
            }

            if (!DataSourceName.IsEquivalentTo(other.DataSourceName))
            {
                return false;
            }

            //manually because company can be null
            if (Company == null ^ other.Company == null)
            {
                // When exactly one side has a company, the reports are not equal. When both are
                // null, the next check is skipped and the comparison goes on.
                return false;
            }

            // compare manually because company can be null
            if (Company != null && !Company.IsEquivalentTo(other.Company))
            {
                return false;
            }

            // The constructor rejects a null version and only the constructor sets it, so this
            // call needs no null guard.
            if (!CurrentVersion.Equals(other.CurrentVersion))
            {
                return false;
            }

            // Together with the next check, two missing owners match, and a present owner is
            // compared by its own Equals, which also decides the case where the other owner is
            // missing.
            if (Owner != null && !Owner.Equals(other.Owner))
            {
                return false;
            }

            if (Owner == null && other.Owner != null)
            {
                return false;
            }

            // The three folder checks work together: two reports without a folder match, a report
            // without a folder never matches one with a folder, and two folders match only when
            // they have the same Guid.
            if (!FolderId.HasValue && other.FolderId.HasValue)
            {
                return false;
            }

            if (FolderId.HasValue && !other.FolderId.HasValue)
            {
                return false;
            }

            if (FolderId.HasValue && other.FolderId.HasValue)
            {
                if (!FolderId.Value.Equals(other.FolderId.Value))
                {
                    return false;
                }
            }

            // can't be null
            if (IsCurrentUserAuthorized != other.IsCurrentUserAuthorized)
            {
                return false;
            }

            // can't be null
            if (IsCurrentUserOwner != other.IsCurrentUserOwner)
            {
                return false;
            }

            // a missing folder path only matches another missing folder path
            if (FolderPath == null ? other.FolderPath != null : !FolderPath.IsEquivalentTo(other.FolderPath))
            {
                return false;
            }

            // The global and per-user sharing flags are compared last and decide the result once
            // every other field matches.
            return IsSharedGlobally == other.IsSharedGlobally && IsShared == other.IsShared;
        }

        public override int GetHashCode()
        {
            // Null strings and a missing owner or folder contribute 0. DataSourceName and
            // CurrentVersion have no null guard because the constructor rejects null for both and
            // neither has a public setter.
            return
                this.Id.GetHashCode() ^
                (Name != null ? Name.GetHashCode() : 0) ^
                (Description != null ? Description.GetHashCode() : 0) ^
                DataSourceId.GetHashCode() ^
                DataSourceName.GetHashCode() ^
                (Company != null ? Company.GetHashCode() : 0) ^
                CurrentVersion.GetHashCode() ^
                (Owner != null ? Owner.GetHashCode() : 0) ^
                (FolderId.HasValue ? FolderId.Value.GetHashCode() : 0) ^
                IsCurrentUserAuthorized.GetHashCode() ^
                IsCurrentUserOwner.GetHashCode() ^
                (FolderPath != null ? FolderPath.GetHashCode() : 0) ^
                IsSharedGlobally.GetHashCode() ^
                IsShared.GetHashCode();
        }

        [DataMember]
        public Guid Id { get; private set; }

        /// <summary>
        /// Name has a public setter, so the constructor's non-empty check holds only until the name
        /// is reassigned.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public long DataSourceId { get; set; }

        [DataMember]
        public string DataSourceName { get; private set; }

        [DataMember]
        public string Company { get; set; }

        /// <summary>
        /// Set only by the constructor, which checks that its ReportId equals Id.
        /// </summary>
        [DataMember]
        public ReportVersion CurrentVersion { get; private set; }

        /// <summary>
        /// Gets or sets the user object of the report's owner.
        /// </summary>
        [DataMember]
        public User Owner { get; set; }

        /// <summary>
        /// Gets or sets the global sharing status of the report.
        /// </summary>
        [DataMember]
        public bool IsSharedGlobally { get; set; }
        
        /// <summary>
        /// Gets or sets the ID of the folder where the report is located.
        /// </summary>
        [DataMember]
        public Guid? FolderId { get; set; }

        /// <summary>
        /// Is the current user authorized to view the report?
        /// </summary>
        [DataMember]
        public bool IsCurrentUserAuthorized { get; set; }

        /// <summary>
        /// Is the current user the owner of the report?
        /// </summary>
        [DataMember]
        public bool IsCurrentUserOwner { get; set; }

        /// <summary>
        /// Gets the folder path of the report
        /// </summary>
        [DataMember]
        public string FolderPath { get; set; }

        /// <summary>
        /// Indicates if this report is shared with anyone or not
        /// </summary>
        [DataMember]
        public bool IsShared { get; set; }

        #region Implementation of IExtensibleDataObject

        /// <summary>
        /// Gets or sets the structure that contains extra data.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Runtime.Serialization.ExtensionDataObject"/> object that contains data that is not recognized as belonging to the data contract.
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
