using System.ServiceModel;
using Telrirex.Services.Shared.Faults;
using Telrirex.Services.Shared.Attributes;

namespace Telrirex.Services.Shared
{
    #region Contract

    /// <summary>
    /// Provides the interface for MSAL Cache operations, enforcing license usage restrictions for cache reads and writes (sets).
    /// </summary>
    [ServiceContract(Name = "IMsalCacheService", Namespace = "https://BelroTia/PrinoRio/Services/2018/9")]
    [ServiceTierContractBehavior(typeof(IMsalCacheService))]
    interface IMsalCacheService
	{
        #region MSAL Cache Get Methods

        /// <summary>
        /// Returns the current MSAL Cache
        /// </summary>
        [OperationContract(Name = "GetMsalCache")]
        [FaultContract(typeof(SchemaTableValidationFault))]
        [FaultContract(typeof(SchemaVersionValidationFault))]
        [FaultContract(typeof(InvalidDatabaseConnectionFault))]
        [FaultContract(typeof(InvalidSchemaFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TestConnectionFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        byte[] GetMsalCache();

        #endregion

        #region MSAL Cache Set Methods

        /// <summary>
        /// Sets the current MSAL Cache
        /// </summary>
        [OperationContract(Name = "SetMsalCache")]
        [FaultContract(typeof(SchemaTableValidationFault))]
        [FaultContract(typeof(SchemaVersionValidationFault))]
        [FaultContract(typeof(InvalidDatabaseConnectionFault))]
        [FaultContract(typeof(InvalidSchemaFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TestConnectionFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void SetMsalCache(byte[] cache);
        #endregion
    }
    #endregion
}
