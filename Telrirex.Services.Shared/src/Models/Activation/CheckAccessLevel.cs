using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Activation
{
	/// <summary>
	/// Represents a request to check an AAD graph API token.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Servicetier", Justification = "The Code member represents a unique API verification code used by services.")]
	[Obfuscation(Exclude = true)] // DataContracts must contain all properties for which their OriginalNames are defined.
	[DataContract(Name = "CheckAccessLevel", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
	public class CheckAccessLevel : IExtensibleDataObject
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="CheckAccessLevel" /> class.
		/// </summary>
		public CheckAccessLevel(String tenantId, String userId, Guid appId)
		{
			// Tenant and user IDs must be non-blank, and the application ID must not be
			// Guid.Empty. Otherwise the request is rejected at construction.
			if (String.IsNullOrWhiteSpace(tenantId))
			{
				throw new ArgumentNullException("tenantId", "The tenant ID cannot be an empty GUID.");
			}
			if (String.IsNullOrWhiteSpace(userId))
			{
				throw new ArgumentNullException("userId");
			}
			if (appId == Guid.Empty)
			{
				throw new ArgumentException("The application ID cannot be an empty GUID.");
			}

			// Properties have private setters, so values are fixed once the constructor has
			// checked them.
			TenantId = tenantId;
            UserId = userId;
            AppId = appId;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the tenant ID.
		/// </summary>
		[DataMember]
		public String TenantId { get; private set; }

		/// <summary>
		/// Gets or sets the user ID.
		/// </summary>
		[DataMember]
        public String UserId { get; private set; }

		/// <summary>
		/// Gets or sets the application ID.
		/// </summary>
		[DataMember]
        public Guid AppId { get; private set; }

		/// <summary>
		/// Gets or sets the data contained in this instance of the object.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }
		#endregion
	}
}
