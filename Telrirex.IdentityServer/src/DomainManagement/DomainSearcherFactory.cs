/*
 * Returns one of two injected searcher instances according to the authentication type read from
 * configuration. The same instances are handed out on every call, so any state they hold is shared
 * between callers. The type is re-read from configuration on each call rather than cached.
 */
using System;
using Telrirex.IdentityServer.Extensions;
using GartaDex;
using GartaDex.DomainManagement;
using Microsoft.Extensions.Configuration;

namespace Telrirex.IdentityServer.DomainManagement
{
    internal class DomainSearcherFactory : IDomainSearcherFactory
    {
        private readonly IConfiguration myConfiguration;
        private readonly MicrosoftGraphSearcher myGraphSearcher;
        private readonly JetActiveDirectorySearcher myActiveDirectorySearcher;

        public DomainSearcherFactory(IConfiguration configuration, MicrosoftGraphSearcher graphSearcher, JetActiveDirectorySearcher activeDirectorySearcher)
        {
            myConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            myGraphSearcher = graphSearcher ?? throw new ArgumentNullException(nameof(graphSearcher));
            myActiveDirectorySearcher = activeDirectorySearcher ?? throw new ArgumentNullException(nameof(activeDirectorySearcher));
        }

        public IDomainSearcher GetDomainSearcher()
        {
            // Throws InvalidOperationException when the setting is missing or is not a valid enum
            // name.
            var type = myConfiguration.GetAuthenticationType();

            switch (type)
            {
                case ServiceAuthenticationType.Windows:
                    return myActiveDirectorySearcher;
                case ServiceAuthenticationType.Office365:
                    return myGraphSearcher;
                // Jet and every other type have no searcher here and end in this exception.
                default:
                    throw new ArgumentOutOfRangeException("authenticationType");
            }
        }
    }
}
