using GartaDex.DomainManagement;

namespace Telrirex.IdentityServer.DomainManagement
{
    /// <summary>
    ///     Factory to pull information about the Azure AD domain currently being used for this deployment of the Jet System.
    /// </summary>
    public interface IDomainSearcherFactory
    {
        /// <summary>
        ///     Gets the domain searcher that should be used to query information about the AD domain being used
        ///     for this Jet deployment.
        /// </summary>
        /// <returns> The instance of the domain seacher responsible for pulling the domain information.</returns>
        IDomainSearcher GetDomainSearcher();
    }
}
