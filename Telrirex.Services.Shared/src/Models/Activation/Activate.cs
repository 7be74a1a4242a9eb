using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using GartaDex;


namespace Telrirex.Services.Shared.Models.Activation
{
	[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Servicetier", Justification = "The Code member represents a unique API verification code used by services.")]
	[Obfuscation(Exclude = true)] // DataContracts must contain all properties for which their OriginalNames are defined.
	[DataContract(Name = "Activate", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
	public class Activate : IExtensibleDataObject
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="Activate" /> class.
		/// </summary>
		public Activate(String data)
		{
			// Data is stored as given, with no check. Null and empty are allowed.
			Data = data;
		}
		#endregion

		#region ISerializable
		/// <summary>
		/// ExtensionData keeps unknown members, so newer senders round-trip without data loss.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }
		#endregion

		#region Properties
		[DataMember]
		public String Data { get; private set; }
		#endregion
	}
}
