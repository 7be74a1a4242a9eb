using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Activation
{
	[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Servicetier", Justification = "The Code member represents a unique API verification code used by services.")]
	[Obfuscation(Exclude = true)] // DataContracts must contain all properties for which their OriginalNames are defined.
	[DataContract(Name = "LicenseInfo", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
	public class LicenseInfo : IExtensibleDataObject
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseInfo" /> class.
		/// </summary>
		public LicenseInfo(String data)
		{
			// Data is stored as given, with no check.
			Data = data;
		}
		#endregion

		#region Properties
		[DataMember]
		public String Data { get; private set; }
		#endregion

		#region ISerializable
		/// <summary>
		/// Keeps unknown contract members so they survive a round trip.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }
		#endregion
	}
}
