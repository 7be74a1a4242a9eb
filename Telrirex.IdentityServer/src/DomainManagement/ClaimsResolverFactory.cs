/*
 * Picks a claims resolver for a user according to the authentication type, after first checking
 * that the user has a login of that type. The Windows and Office365 resolvers are built from that
 * login's username, and the Office365 one also gets the injected token manager. The Jet resolver
 * takes the whole user model instead.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Shared;
using Telrirex.IdentityServer.TokenManagement;
using GartaDex;
using GartaDex.DomainManagement;

namespace Telrirex.IdentityServer.DomainManagement
{
    public class ClaimsResolverFactory : IClaimsResolverFactory
    {
        private readonly ITokenManager myTokenManager;

        public ClaimsResolverFactory(ITokenManager tokenManager)
        {
            myTokenManager = tokenManager ?? throw new ArgumentNullException(nameof(tokenManager));
        }

        public IClaimsResolver GetClaimsResolver(ServiceAuthenticationType type, UserModel userModel)
        {
            // The login's AuthenticationType string is compared with the enum's data-member string
            // form, so a login stored under another spelling is not found; if several logins
            // match, the first one wins.
            var login = userModel.Logins.FirstOrDefault(a => a.AuthenticationType == type.ToDataMemberString());

            if (login is null)
            {
                throw new InvalidOperationException($"User with id {userModel.Uuid} does not have a login of type {type}");
            }

            switch (type)
            {
                case ServiceAuthenticationType.Windows:
                    return new ActiveDirectoryClaimsResolver(login.Username);
                case ServiceAuthenticationType.Office365:
                    return new MicrosoftGraphClaimsResolver(myTokenManager, login.Username);
                case ServiceAuthenticationType.Jet:
                    return new JetAccountClaimsResolver(userModel);
                // Any other enum value throws here, even when the user does have a matching login.
                default:
                    throw new InvalidOperationException($"Authentication type {type} not supported");
            }
        }
    }
}
