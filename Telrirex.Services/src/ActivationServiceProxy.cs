/*
 * Forwards activation and license-info requests to a remote activation service over JSON and keeps
 * each user's activation token in the database. Activate and GetLicenseInfo parse the caller's
 * request text, fill in the configured activation code when the request has none, and send it on.
 * Activate also fills in the signed-in user's email. GetActivationToken returns the stored token
 * while it is still valid. Otherwise it activates the user through Activate, or extends the old
 * token by up to a day if activation fails, and then saves the result on the user. The admin-only
 * Get/SetActivationCode methods read and write the shared code in the settings singleton.
 */
using System;
using System.Data.Entity;
using System.Reflection;
using System.Security.Claims;
using System.Text;
using Telrirex.Data.Shared;
using Telrirex.Services.AccessManagement;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models.Activation;
using BelviDor.Database.Entities;
using ServiceStack.ServiceClient.Web;

namespace Telrirex.Services
{
    /// <summary>
    /// The <see cref="ActivationServiceProxy"/> class
    /// is the proxy to external Telrirex application activation service
    /// that manages user activation states.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [ServiceErrorHandler]
    [System.ServiceModel.ServiceBehavior(
        InstanceContextMode = System.ServiceModel.InstanceContextMode.Single,
        Namespace = "http://BelroTia/PrinoRio/Services/2018/9",
        Name = "ActivationServiceProxy")]
    internal class ActivationServiceProxy : TelrirexServiceBase, IActivationServiceProxy
    {
        /// <summary>
        /// Name of the class.
        /// </summary>
        private const string ClassName = "ActivationServiceProxy";

        /// <summary>
        /// Activates the specified activation data.
        /// </summary>
        /// <param name="activationData">The activation data.</param>
        /// <returns><see cref="ActivateResponse"/>.</returns>
        [AllowAnonymous]
        public ActivateResponse Activate(Activate activationData)
        {
           using (new TraceActivity("Activate", ClassName, "Activate")) 
            {
                // get the activation request
                var activationRequest = ActivationRequest.Parse(activationData.Data);

                // check for activation code
                if (activationRequest.Code == Guid.Empty)
                {
                    // When the request has no code, the configured code is used. A missing,
                    // unparsable or empty configured code ends the call with NoActivationCodeFault
                    // before anything is sent.
                    Guid value;
                    if (!Guid.TryParse(TelrirexServicesSettings.Instance.ActivationCode, out value) ||
                        value == Guid.Empty)
                        throw new
                            System.ServiceModel.FaultException
                            <NoActivationCodeFault>
                            (new NoActivationCodeFault());
                    activationRequest.Code = value;
                }
                // The email lookup runs only for an authenticated caller whose request has no
                // email. If the lookup throws, the exception is swallowed and the request goes out
                // with no email.
                if (string.IsNullOrEmpty(activationRequest.EmailAddress) &&
                    GetClaimsPrincipal().Identity.IsAuthenticated)
                {
                    // fill email address
                    try
                    {
                        using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                        {
                            var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                            UserEntity user = authorizationManager.CurrentUser;
                            // The O365 address wins when present. For example, a user with O365
                            // "a@x" and email "b@y" sends "a@x", and one with an empty O365
                            // address sends "b@y".
                            var emailAddress = string.IsNullOrEmpty(user.O365EmailAddress) ? user.EmailAddress : user.O365EmailAddress;
                            activationRequest.EmailAddress = emailAddress;
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }

                // create new activate user request
                activationData = new Activate(activationRequest.ToString());

                // send request and return the response
                using (var client = new JsonServiceClient(ServiceConstants.ActivationServiceProxy.ActivationServiceUri))
                {
                    // The request is always re-serialized from the parsed object, so a filled-in
                    // code or email is what the remote service receives. The remote response is
                    // returned without changes.
                    var response = client.Send<ActivateResponse>(activationData);
                    return response;

                }
            }
        }

        /// <summary>
        /// Same flow as Activate, except that no email is filled in. The request is rebuilt only
        /// when the configured code was substituted, so otherwise the caller's original data is
        /// forwarded as-is.
        /// </summary>
        [AllowAnonymous]
        public LicenseInfoResponse GetLicenseInfo(LicenseInfo licenseInfo)
        {
            using (new TraceActivity("GetLicenseInfo", ClassName, "GetLicenseInfo"))
            {
                // get the license info request
                var licenseInfoRequest = LicenseInfoRequest.Parse(licenseInfo.Data);

                // check for activation code
                if (licenseInfoRequest.Code == Guid.Empty)
                {
                    Guid value;
                    if (!Guid.TryParse(TelrirexServicesSettings.Instance.ActivationCode, out value) ||
                        value == Guid.Empty)
                        throw new
                            System.ServiceModel.FaultException
                            <NoActivationCodeFault>
                            (new NoActivationCodeFault());
                    licenseInfoRequest.Code = value;
                    licenseInfo = new LicenseInfo(licenseInfoRequest.ToString());
                }

                // send request and return the response
                using (var client = new JsonServiceClient(ServiceConstants.ActivationServiceProxy.ActivationServiceUri))
                {
                    var response = client.Send<LicenseInfoResponse>(licenseInfo);
                    return response;
                }
            }
        }

        /// <summary>
        /// Gets the activation token.
        /// </summary>
        /// <returns><see cref="ActivationToken"/>.</returns>
        public ActivationToken GetActivationToken()
        {
            using (new TraceActivity("GetActivationToken", ClassName, "GetActivationToken"))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    // first, let's see if there is any unexpired token
                    if (authorizationManager.CurrentUser.ActivationToken != null && TelrirexServicesSettings.Instance.KeepUnexpiredToken)
                    {
                        try
                        {
                            // The stored token is UTF-16 text kept as bytes. A parse failure falls
                            // through to reactivation, but other exceptions escape the method.
                            var cachedToken = DeserializeToken(authorizationManager.CurrentUser.ActivationToken);
                            // The cached token is reused only if it has not expired, its status is
                            // not Unlicensed and its reason is NotApplicable. Any other token is
                            // replaced by a fresh activation below.
                            if (cachedToken.TokenExpirationDate > DateTime.UtcNow &&
                                cachedToken.UserStatus != UserLicenseStatus.Unlicensed &&
                                cachedToken.UnlicensedReason == UnlicensedReason.NotApplicable)
                                return cachedToken;
                        }
                        catch (ActivationTokenParseException)
                        {
                            // ignore
                        }
                    }

                    // if not properly licensed, then we need to license the user
                    ActivationToken token;
                    try
                    {
                        // ActivateUser passes an empty code, so Activate substitutes the
                        // configured one. Because the email is supplied here, Activate skips its
                        // own lookup unless the email is empty.
                        UserEntity user = authorizationManager.CurrentUser;
                        string email = string.IsNullOrEmpty(user.O365EmailAddress) ? user.EmailAddress : user.O365EmailAddress;
                        token = ActivateUser(user.Name, user.Domain, email);
                    }
                    catch (System.ServiceModel.FaultException<NoActivationCodeFault>)
                    {
                        // no licensing information -- pass this fault along because UI will show it.
                        throw;
                    }
                    catch (Exception)
                    {
                        // Any other activation failure, such as a network error, falls back to the
                        // previously stored token.
                        try
                        {
                            // use grace period
                            token = ActivationToken.Parse(Encoding.Unicode.GetString(authorizationManager.CurrentUser.ActivationToken));
                            // The grace limit is now plus one day. A licensed stored token that
                            // expires before that limit, including one that has already expired,
                            // gets its expiration moved to the limit. A token already expiring
                            // later keeps its date.
                            var gracePeriodEndDate = DateTime.UtcNow.AddDays(1);
                            if (token != null && token.TokenExpirationDate < gracePeriodEndDate && 
                                token.UserStatus != UserLicenseStatus.Unlicensed &&
                                token.UnlicensedReason == UnlicensedReason.NotApplicable)
                            {
                                token.TokenExpirationDate = gracePeriodEndDate;
                            }
                        }
                        catch
                        {
                            // A missing or unparsable stored token, or any failure while reading
                            // it, leaves no token. The null is then both saved and returned.
                            token = null;
                        }
                    }

                    // A null token clears the stored value. SaveChanges must run before the
                    // context is disposed, or the updated token is lost.
                    authorizationManager.CurrentUser.ActivationToken = token != null ? token.ToBytes() : null;
                    entities.SaveChanges();

                    return token;
                }
            }
        }

        /// <summary>
        /// Gets the activation code.
        /// </summary>
        /// <returns><see cref="Guid"/></returns>
        public Guid GetActivationCode()
        {
            using (new TraceActivity("GetActivationCode", ClassName, "GetActivationCode"))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // The admin check runs in its own short-lived context that is disposed before
                    // settings are touched. A non-admin caller is stopped here.
                    AuthorizationManager.AuthorizeAdmin(GetClaimsPrincipal(), entities);
                }

                // reload settings
                TelrirexServicesSettings.Instance.Reload();

                // read
                Guid activationCodeGuid;
                if (string.IsNullOrEmpty(TelrirexServicesSettings.Instance.ActivationCode) || 
                    !Guid.TryParse(TelrirexServicesSettings.Instance.ActivationCode, out activationCodeGuid))
                {
                    // return empty
                    ServiceLogger.AddLogEntry("ActivationServiceProxy", "GetActivationCode", "Invalid activation code.");
                    // An absent or unparsable code returns Guid.Empty. Activate treats that value
                    // as "no code" and raises NoActivationCodeFault.
                    return Guid.Empty;
                }

                ServiceLogger.AddLogEntry("ActivationServiceProxy", "GetActivationCode", string.Format("Activation Code: {0}", activationCodeGuid));
                return activationCodeGuid;
            }
        }

        /// <summary>
        /// Sets the activation code.
        /// </summary>
        /// <param name="activationCode">The activation code.</param>
        public void SetActivationCode(Guid activationCode)
        {
            using (new TraceActivity("SetActivationCode", ClassName, "SetActivationCode"))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // Only an authorized admin reaches the write below.
                    AuthorizationManager.AuthorizeAdmin(GetClaimsPrincipal(), entities);
                }

                // The Guid is stored in its default string form, which Guid.TryParse in the other
                // methods reads back. Save persists it for later Reload calls.
                TelrirexServicesSettings.Instance.ActivationCode = activationCode.ToString();
                TelrirexServicesSettings.Instance.Save();

                ServiceLogger.AddLogEntry("ActivationServiceProxy", "SetActivationCode", string.Format("Activation Code: {0}", activationCode));
            }
        }

        #region Helpers

        /// <summary>
        /// Activates the user.
        /// </summary>
        /// <returns><see cref="ActivationToken"/></returns>
        private ActivationToken ActivateUser(string username, string domain, string emailAddress)
        {
            // create activation request
            var request = new ActivationRequest(
                Guid.Empty, 
                true,
                GetBuild(),
                null,
                username,
                domain,
                emailAddress,
                GetClaimsPrincipal().Identity.Name);
            // This goes through the public Activate, so code substitution and
            // NoActivationCodeFault apply here too. The remote response's Data is parsed as the
            // token, and a parse error reaches the grace-period handler in GetActivationToken.
            var response = Activate(new Activate(request.ToString()));
            return ActivationToken.Parse(response.Data);
        }

        /// <summary>
        /// Deserializes the token.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns><see cref="ActivationToken"/></returns>
        private ActivationToken DeserializeToken(byte[] bytes)
        {
            // Decodes the bytes as UTF-16 little-endian, the same encoding the grace-period path
            // uses to read the stored token.
            var textToken = Encoding.Unicode.GetString(bytes);
            return ActivationToken.Parse(textToken);
        }

        /// <summary>
        /// Gets the build.
        /// </summary>
        /// <returns><see cref="System.String"/>.</returns>
        private string GetBuild()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var name = assembly.GetName();
            return name.Version.ToString();
        }
        #endregion
    }
}
