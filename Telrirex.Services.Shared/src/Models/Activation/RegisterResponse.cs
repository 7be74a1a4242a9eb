using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Activation
{
	/// <summary>
	/// Represents a response from the service to a request to activate a license.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Servicetier", Justification = "The Code member represents a unique API verification code used by services.")]
	[Obfuscation(Exclude = true)] // DataContracts must contain all properties for which their OriginalNames are defined.
	[DataContract(Name = "RegisterResponse", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
	public class RegisterResponse : IExtensibleDataObject
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="RegisterResponse" /> class.
		/// </summary>
		public RegisterResponse(Guid activationCode, AccessLevel accessLevel)
		{
			ActivationCode = activationCode;
			// The access level is sent as its integer value. Callers must cast it back to
			// AccessLevel, and the enum values must stay stable.
			AccessLevel = (Int32)accessLevel;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the <see cref="ActivationToken.Code" /> of the produced <see cref="ActivationToken" />.
		/// </summary>
		[DataMember]
		public Guid ActivationCode { get; private set; }

		/// <summary>
		/// Gets the access level.
		/// </summary>
		[DataMember]
		public Int32 AccessLevel { get; private set; }

		/// <summary>
		/// Gets or sets the data contained in this instance of the object.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }
		#endregion
	}
}
