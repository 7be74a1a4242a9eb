/*
 * Request to validate a user within a tenant. It carries the tenant Guid, the user's provisioning
 * data, a selected language, whether the login is the default one, and an array of group strings.
 */
using System;
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class UserValidationRequestModel
    {
        [DataMember]
        public Guid TenantUuid { get; set; }

        [DataMember]
        public UserProvisionModel UserProvisionModel { get; set;}

        [DataMember]
        public string SelectedLanguage { get; set;}

        [DataMember]
        public bool IsDefaultLogin { get; set;}

        [DataMember]
        public string[] Groups { get; set;}
    }
}
