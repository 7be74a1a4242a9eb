namespace Telrirex.Services.Shared.Models
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// Answer of the service tier to a connection test: named properties such as ServiceVersion,
    /// ServiceBuild and IsCustomInstallerAvailable.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "TestConnectionResult", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class TestConnectionResult : IExtensibleDataObject
    {
        [DataMember]
        private TestConnectionProperties myProperties;

        public TestConnectionProperties Properties => myProperties ?? (myProperties = new TestConnectionProperties());

        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// Reading a property the service did not send gives null instead of throwing.
    /// </summary>
    [CollectionDataContract(Name = "TestConnectionProperties", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3", ItemName = "Property", KeyName = "Name", ValueName = "Value")]
    internal class TestConnectionProperties : Dictionary<string, string>
    {
        public new string this[string name]
        {
            get => TryGetValue(name, out var value) ? value : null;
            set => base[name] = value;
        }
    }

    /// <summary>
    /// A user's Customer Experience Improvement Program choice; a null OptIn means the user has
    /// not chosen yet.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "CeipInfo", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class CeipInfo(Guid userId, bool? optIn) : IExtensibleDataObject
    {
        [DataMember]
        public Guid UserId { get; private set; } = userId;

        [DataMember]
        public bool? OptIn { get; private set; } = optIn;

        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// The multi-factor app registration of the caller, passed through the app registration
    /// service as it is; members a peer sends are kept in ExtensionData.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "MultiFactorAuthDetails", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class MultiFactorAuthDetails : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// The data source a budget reads from; equal when id, name and type are equal.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "DataSourceModel", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class DataSourceModel(long? id, string name, GartaDex.DataSourceType type) : IExtensibleDataObject
    {
        [DataMember]
        public long? Id { get; private set; } = id;

        [DataMember]
        public string Name { get; private set; } = name;

        [DataMember]
        public GartaDex.DataSourceType Type { get; private set; } = type;

        public ExtensionDataObject ExtensionData { get; set; }

        public override bool Equals(object obj)
        {
            return obj is DataSourceModel other && Id == other.Id && Name == other.Name && Type == other.Type;
        }

        public override int GetHashCode()
        {
            return (Id?.GetHashCode() ?? 0) ^ (Name?.GetHashCode() ?? 0) ^ Type.GetHashCode();
        }
    }
}
