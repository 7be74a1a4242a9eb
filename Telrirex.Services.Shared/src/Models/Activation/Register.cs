namespace Telrirex.Services.Shared.Models.Activation
{
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;
    using Shared;

    /// <summary>
    /// Represents a Telrirex Service Tier request to register an tenant and application registration
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = nameof(Register), Namespace = DataContracts.SchemaNamespace)]
    public class Register : IExtensibleDataObject
    {

        /// <summary>
        /// Azure AD tenant identifier which affects scopes in the returned token
        /// </summary>
        [DataMember]
        public string TenantId { get; private set; }

        /// <summary>
        /// AAD object ID or user principal name (preferred). Used to lookup users in Graph API
        /// for display name which is inserted into a row in the licensing service.
        /// </summary>
        [DataMember]
        public string UserId { get; private set; }

        /// <summary>
        /// SaaS application ID to uniquely identify the application identity in Azure AD when its service principal
        /// is created in the tenant. This ID with the application service principal object ID.
        /// </summary>
        [DataMember]
        public Guid AppId { get; private set; }

        /// <summary>
        /// Used by data contract serialization
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
        
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="tenantId">Value for <see cref="TenantId" /></param>
        /// <param name="userId">Value for <see cref="UserId" /></param>
        /// <param name="appId">Value for <see cref="AppId" /></param>
        public Register(string tenantId, string userId, Guid appId)
        {
            // Whitespace-only values are rejected too, yet they are reported as
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(tenantId))
                throw new ArgumentNullException(nameof(tenantId));
            if (string.IsNullOrWhiteSpace(userId))
                throw new ArgumentNullException(nameof(userId));
            // An empty Guid is refused because it cannot identify an application. The exception
            // message holds the parameter name, not a param name argument.
            if (appId == Guid.Empty)
                throw new ArgumentException(nameof(appId));
            TenantId = tenantId;
            UserId = userId;
            AppId = appId;
        }

    }
}
