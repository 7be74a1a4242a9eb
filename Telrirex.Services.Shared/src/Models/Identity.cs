/*
 * Represents a user or group identity with domain, names, email addresses, security level,
 * permission flags, web permissions and CEIP data, for data-contract serialization. The
 * constructor fills these in, and it rejects an admin that cannot create data sources. CEIP values
 * are stored only for users, and their properties throw when read on a group. Equals and
 * GetHashCode start from the base identity and add the domain, security, email and group-user
 * values. They include the CEIP values only for users and treat WebPermissions as an unordered
 * set.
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
    [DataContract(Name = "Identity", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    public class Identity : IdentityBase
    {
        #region Constructors
        /// <summary>
        /// Creates a user identity with no id and no name; all other properties keep their type
        /// defaults.
        /// </summary>
        public Identity()
            : base(null, null, IdentityType.User)
        {
        }

        // ReSharper disable once TooManyDependencies
        public Identity(Int64? id = null, String domain = null, String name = null, SecurityLevel securityLevel = SecurityLevel.User, Boolean canCreateDataSources = false, IdentityType type = IdentityType.User, String fullName = null, String emailAddress = null, bool? ceipOptIn = null, Guid? ceipUserId = null, string domainId = null, string office365Email = null, Guid? uuid = null)
            : base(id, name, type)
        {
            Domain = domain;
            SecurityLevel = securityLevel;
            CanCreateDataSources = canCreateDataSources;
            // FullName falls back to the account name, so an identity built with only name "user1"
            // reports "user1" as its full name.
            FullName = fullName ?? name;
            EmailAddress = emailAddress;
            DomainId = domainId;
            O365EmailAddress = office365Email;
            // A missing Uuid becomes Guid.Empty because the property is not nullable.
            Uuid = uuid ?? Guid.Empty;
            // Type was set by the base constructor from the type argument. For groups the CEIP
            // fields keep their defaults of null and Guid.Empty.
            if (Type == IdentityType.User)
            {
                // The CEIP opt in is only stored for users.
                CeipOptIn = ceipOptIn;
                CeipUserId = ceipUserId ?? Guid.Empty;
            }

            // The check runs after all assignments, so it sees the final values; for example,
            // SecurityLevel.Admin with canCreateDataSources false throws ArgumentException.
            if (SecurityLevel == SecurityLevel.Admin && !CanCreateDataSources)
                throw new ArgumentException("Admin users must be allowed to create data sources.");
        }
        #endregion

        #region Properties

        #region Public Properties

        [DataMember]
        public Guid Uuid { get; set; }

        [DataMember]
        public String Domain { get; private set; }

        [DataMember]
        public SecurityLevel SecurityLevel { get; set; }

        [DataMember]
        public Boolean CanCreateDataSources { get; set; }

        /// <summary>
        /// The CEIP values and permissions are serialized through their private fields.
        /// Serialization therefore never calls the CeipOptIn and CeipUserId getters, which throw
        /// for groups.
        /// </summary>
        [DataMember]
        private bool? myCeipOptIn;

        [DataMember]
        public String FullName { get; private set; }

        [DataMember]
        public String EmailAddress { get; private set; }

        [DataMember]
        public bool IsGroupUser { get; set; }

        [DataMember]
        public bool IsLocal { get; set; }

        [DataMember]
        public string DomainId { get; set; }

        [DataMember]
        public string O365EmailAddress { get; set; }

        /// <summary>
        /// The user is a member of a budget, and holds an approver or contributor role on an assignment.
        /// </summary>
        [DataMember]
        public bool IsBudgetUser { get; set; }

        [DataMember]
        public bool HasBudgetingRole { get; set; }

        [DataMember]
        private Collection<PermissionType> myPermissions;
        public Collection<PermissionType> WebPermissions
        {
            get
            {
                return myPermissions ?? (myPermissions = new Collection<PermissionType>());
            }
        }

        /// <summary>
        /// Reading this on a group identity throws InvalidOperationException; the private setter is
        /// used only by the constructor.
        /// </summary>
        public bool? CeipOptIn
        {
            get
            {
                if (Type == IdentityType.Group)
                    throw new InvalidOperationException("Property is not valid for group identities.");
                return myCeipOptIn;
            }
            private set
            {
                myCeipOptIn = value;
            }
        }

        [DataMember]
        private Guid myCeipUserId;
        public Guid CeipUserId
        {
            get
            {
                if (Type == IdentityType.Group)
                    throw new InvalidOperationException("Property is not valid for group identities.");
                return myCeipUserId;
            }
            private set
            {
                myCeipUserId = value;
            }
        }
        #endregion

        #endregion

        #region Methods

        #region Public Methods

        public override bool Equals(Object obj)
        {
            var other = obj as Identity;
            if (other == null || !base.Equals(other))
                return false;

            if (Domain != other.Domain)
                return false;
            if (SecurityLevel != other.SecurityLevel)
                return false;
            if (CanCreateDataSources != other.CanCreateDataSources)
                return false;
            // The CEIP values are read only when this identity is a user, because their getters
            // throw for groups.
            if (Type == IdentityType.User)
            {
                if (CeipOptIn != other.CeipOptIn)
                    return false;
                if (CeipUserId != other.CeipUserId)
                    return false;
            }
            // Permissions are compared without regard to order: the counts must match and every
            // permission here must appear in the other list.
            if (WebPermissions.Count != other.WebPermissions.Count)
                return false;
            if (!WebPermissions.All(p => other.WebPermissions.Contains(p)))
                return false;
            if (EmailAddress != other.EmailAddress)
                return false;
            if (IsGroupUser != other.IsGroupUser)
                return false;
            if (O365EmailAddress != other.O365EmailAddress)
                return false;
            return true;
        }

        /// <summary>
        /// Each value is folded in with XOR, so permission order does not change the hash, matching
        /// Equals. CEIP values are added only for users, for the same reason Equals skips them on
        /// groups.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 0;
            hashCode ^= base.GetHashCode();
            hashCode ^= Domain?.GetHashCode() ?? 0;
            hashCode ^= SecurityLevel.GetHashCode();
            hashCode ^= CanCreateDataSources.GetHashCode();
            hashCode ^= EmailAddress.SafeGetHashCode();
            hashCode ^= IsGroupUser.GetHashCode();
            hashCode ^= O365EmailAddress?.GetHashCode() ?? 0;
            if (Type == IdentityType.User)
            {
                hashCode ^= CeipUserId.GetHashCode();
                hashCode ^= CeipOptIn != null ? CeipOptIn.GetHashCode() : 0;
            }

            // ReSharper disable once ImplicitlyCapturedClosure
            WebPermissions.ForEach(p => hashCode ^= p.GetHashCode());

            return hashCode;
        }

        public override string ToString()
        {
            if (Domain == null || Name == null)
                return string.Empty;
            return Domain + "\\" + Name;
        }
        #endregion
        #endregion
    }
}
