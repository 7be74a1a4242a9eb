using System;
using System.Configuration;
using System.Web;
using PririNor.Web.Areas.Accounts.Helpers;
using PririNor.Web.Helpers;

namespace Telrirex.Services.Client.ServiceClientProviders
{
    /// <summary>
    /// The web app's connection to the service tier: host and port from the appSettings
    /// PrinoRioHost and PrinoRioPort, the signed-in user's refresh token from the session, and one
    /// service session id per web session.
    /// </summary>
    internal class WebServiceClientProviderConfiguration : IUserTokenServiceClientProviderConfiguration
    {
        private const string SessionIdKey = "ServiceSessionId";

        public string Host => ConfigurationManager.AppSettings["PrinoRioHost"];

        public int Port => int.TryParse(ConfigurationManager.AppSettings["PrinoRioPort"], out var port) ? port : 0;

        public Guid SessionId
        {
            get
            {
                var session = HttpContext.Current?.Session;
                if (session == null)
                {
                    return Guid.Empty;
                }
                if (!(session[SessionIdKey] is Guid id))
                {
                    session[SessionIdKey] = id = Guid.NewGuid();
                }
                return id;
            }
        }

        public string ClientId => ConfigurationManager.AppSettings["ClientId"];

        public string JetHubUri => LoginManager.TelrirexHubUri;

        public string RefreshToken => SessionWrapper.RefreshToken;

        public void SaveToken(string refreshToken)
        {
            SessionWrapper.RefreshToken = refreshToken;
        }
    }
}
