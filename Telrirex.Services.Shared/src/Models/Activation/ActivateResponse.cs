using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using GartaDex;


namespace Telrirex.Services.Shared.Models.Activation
{
	[Obfuscation(Exclude = true)] // DataContracts must contain all properties for which their OriginalNames are defined.
	[DataContract(Name = "ActivateResponse", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
	public class ActivateResponse : IExtensibleDataObject
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ActivateResponse" /> class.
		/// </summary>
		public ActivateResponse(String data)
		{
			// Data is stored unchanged, with no check for null or empty.
			Data = data;
		}
		#endregion

		#region ISerializable
		public ExtensionDataObject ExtensionData { get; set; }
		#endregion

		#region Properties
		[DataMember]
		public String Data { get; private set; }
		#endregion
	}
}
