/*
 * Base session-required WCF contract that adds a session-ending CloseSession to IJetDataSource,
 * plus a separate lookup contract that exposes the QueryFields getter as a service operation.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Telrirex.Data.Cubes;
using Telrirex.Services.Shared;

namespace Telrirex.Data
{
    /// <summary>
    /// Represents a mini-JetData data source embedded in a NAV
    /// Page object on the client machine.
    /// </summary>
    [ServiceContract(Namespace = "https://www.belrotia.com/jet.data.nav/navremotedataservice", SessionMode = SessionMode.Required)]
    internal interface IRemoteDataService : IJetDataSource
    {
        /// <summary>
        /// IsTerminating makes CloseSession the last call the session accepts; the channel closes
        /// after it.
        /// </summary>
        [OperationContract(IsTerminating = true)]
        [FaultContract(typeof(JetUnexpectedFault))]
        void CloseSession();
    }

    [ServiceContract(Namespace = "https://www.belrotia.com/jet.data.nav/navremotedataservice", SessionMode = SessionMode.Required)]
    internal interface IRemoteLookupQuery
    {
        IEnumerable<string> QueryFields
        {
            [OperationContract]
            [FaultContract(typeof(JetUnexpectedFault))]
            get;
        }
    }
}
