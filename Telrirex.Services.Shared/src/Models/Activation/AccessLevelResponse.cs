namespace Telrirex.Services.Shared.Models.Activation
{
    using System.Reflection;
    using System.Runtime.Serialization;
    using Shared;

    /// <summary>
    /// Response from an activation query
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "AccessLevelResponse", Namespace = DataContracts.SchemaNamespace)]
    public class AccessLevelResponse : IExtensibleDataObject
    {
        /// <summary>
        /// Access level
        /// </summary>
        [DataMember]
        public int AccessLevel { get; private set; }

        /// <summary>
        /// Whether Telrirex 365 Financials purchase is available
        /// </summary>
        [DataMember]
        public bool IsTelrirex365FinancialsPurchaseAvailable { get; private set; }

        /// <summary>
        /// Whether a new version of Telrirex 365 Financials is available
        /// </summary>
        [DataMember]
        public bool IsTelrirex365FinancialsNewVersionAvailable { get; private set; }

        /// <summary>
        /// Whether the user has ever activated online
        /// </summary>
        [DataMember]
        public bool UserHasActivated { get; private set; }

        /// <summary>
        /// Used by data contract serialization
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="accessLevel">Value for <see cref="AccessLevel" /></param>
        /// <param name="isTelrirexFinancialsPurchaseAvailable">Value for <see cref="IsTelrirex365FinancialsPurchaseAvailable" /></param>
        /// <param name="isTelrirexFinancialsNewVersionAvailable">Value for <see cref="IsTelrirex365FinancialsNewVersionAvailable" /></param>
        /// <param name="userHasActivated">Value for <see cref="UserHasActivated" /></param>
        public AccessLevelResponse(AccessLevel accessLevel, bool isTelrirexFinancialsPurchaseAvailable, bool isTelrirexFinancialsNewVersionAvailable, bool userHasActivated)
        {
            // The enum is stored as an int so the contract carries a plain number; unknown values
            // pass through unchecked.
            AccessLevel = (int)accessLevel;
            IsTelrirex365FinancialsPurchaseAvailable = isTelrirexFinancialsPurchaseAvailable;
            IsTelrirex365FinancialsNewVersionAvailable = isTelrirexFinancialsNewVersionAvailable;
            UserHasActivated = userHasActivated;
        }

    }
}
