namespace Telrirex.Services.Shared.Models
{
	using System.Reflection;
	using System.Runtime.Serialization;

	/// <summary>
	/// Represents Telrirex Workbook file data.
	/// </summary>
	[Obfuscation(Exclude = true)]
    [DataContract(Name = "WorkbookData", Namespace = DataContracts.SchemaNamespace)]
    internal class FileData : IExtensibleDataObject
	{
		/// <summary>
		/// File name
		/// </summary>
		[DataMember]
		public string Name { get; private set; }
		
		/// <summary>
		/// File data
		/// </summary>
		[DataMember]
		public byte[] Bytes { get; private set; }

		/// <summary>
		/// Used by data contract serialization
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Value for <see cref="Name" /></param>
		/// <param name="bytes">Value for <see cref="Bytes" /></param>
		public FileData(string name, byte[] bytes)
		{
			// The array is kept as given, not copied, so changes by the caller reach the
			// serialized payload.
			Name = name;
			Bytes = bytes;
		}
	}
}
