/*
 * Supplies the Professional edition's activation and license lookups. Activate tries three sources
 * in turn. In platform mode it generates a platform token and pushes its connectors to the data
 * source service. Otherwise, when a configuration service server is set and no code was passed, it
 * tries the service tier. Failing that, it uses an explicit or registry activation code and sends
 * the request through the service-tier client or a JSON client, depending on the
 * ActivateViaServiceTier setting. A successful service-tier attempt sets that setting and saves
 * it, so later Activate and GetLicenseInfo calls take the service-tier route. TokenIsValid then
 * screens the token that results.
 */
using System;

using TalbeTia;
using Telrirex.Licensing.Shared;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;

using ServiceStack.ServiceClient.Web;

namespace Telrirex.Framework
{
    internal class BelroTiaProfessionalProduct : IProduct
    {
        private string UserName { get; }

        public BelroTiaProfessionalProduct(string userName)
        {
            // The user name is required because it is embedded in every activation request this
            // class builds.
            UserName = userName ?? throw new ArgumentNullException(nameof(userName));
        }

        public EditionType Edition
        {
            get { return EditionType.Professional; }
        }

        public void Setup()
        {
        }

        public ActivationRequest GetActivationRequest(Guid activationCode)
        {
            // The request carries the code, a true flag, the build from EnvironmentUtility and the
            // user name; the four remaining string fields are sent empty.
            return new ActivationRequest(activationCode, true, EnvironmentUtility.Build, UserName, string.Empty, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Guid.Empty, the default, means the caller supplied no code, which enables the
        /// service-tier attempt and the registry fallback below.
        /// </summary>
        public ActivationToken Activate(Guid activationCode = default(Guid))
        {            
            if (JetSettings.Instance.Platform)
            {
                var token = ActivationToken.GeneratePlatformToken(false);

                try
                {
                    // Only EndpointNotFoundException is caught, so the platform token is still
                    // returned when the data source service is unreachable; any other failure
                    // during the sync propagates to the caller.
                    using (var dataSourceClient = JetSettingsServiceClientProvider.Instance.GetDataSourceServiceClient())
                    {
                        dataSourceClient.SynchronizeConnectors(token.Connectors);
                    }
                }
                catch (System.ServiceModel.EndpointNotFoundException)
                {
                    // in this case just return the activation token, it's not required for SVG
                }

                return token;
            }

            var configurationServer = JetSettings.Instance.ConfigurationServiceServer;

            // This attempt is skipped whenever an explicit code is passed; if it fails, control
            // falls through to the code-based path rather than returning.
            if (string.IsNullOrEmpty(configurationServer) == false && activationCode == Guid.Empty)
            {
                var success = TryActivateViaServiceTier(out var result);

                if (success)
                {
                    return result;
                }
            }

            var registryActivationCode = Guid.Empty;
            // Short-circuit evaluation means the registry is read only when no explicit code was
            // given; registryActivationCode stays Guid.Empty unless the lookup succeeds.
            if (activationCode != Guid.Empty || EnvironmentUtility.TryGetRegistryActivationCode(out registryActivationCode))
            {
                // There's an activation code the API wants us to use.
                var activationCodeToUse = activationCode == Guid.Empty ? registryActivationCode : activationCode;
                var activationRequest = GetActivationRequest(activationCodeToUse);
                var activateObject = new Services.Shared.Models.Activation.Activate(activationRequest.ToString());

                Services.Shared.Models.Activation.ActivateResponse response;
                // This flag may have been turned on and saved by an earlier successful
                // TryActivateViaServiceTier call.
                if (JetSettings.Instance.ActivateViaServiceTier)
                {
                    using (var client = JetSettingsServiceClientProvider.Instance.GetActivationServiceClient())
                    {
                        response = client.Activate(activateObject);
                    }
                }
                else
                {
                    response = new JsonServiceClient(ServiceConstants.ActivationServiceProxy.ActivationServiceUri)
                        .Send<Services.Shared.Models.Activation.ActivateResponse>(activateObject);
                }

                return ActivationToken.Parse(response.Data);
            }

            // Null is returned when neither the caller nor the registry supplied a code;
            // TokenIsValid treats null as invalid.
            return null;
        }

        public LicenseInfoToken GetLicenseInfo(Guid activationCode)
        {
            var licenseInfo = new Services.Shared.Models.Activation.LicenseInfo(new LicenseInfoRequest(activationCode).ToString());
            LicenseInfoResponse response;
            // Uses the same routing switch as Activate, so license queries follow whichever route
            // activation last settled on.
            if (JetSettings.Instance.ActivateViaServiceTier)
            {
                using (var client = JetSettingsServiceClientProvider.Instance.GetActivationServiceClient())
                {
                    response = client.GetLicenseInfo(licenseInfo);
                }
            }
            else
            {
                using (var client = new JsonServiceClient(ServiceConstants.ActivationServiceProxy.ActivationServiceUri))
                {
                    response = client.Send<LicenseInfoResponse>(licenseInfo);
                }
            }
            return LicenseInfoToken.Parse(response.Data);
        }

        /// <summary>
        /// Checks run in order: a missing token, then a token not valid for the current user, then
        /// a Session license type; the first to fail makes the result false.
        /// </summary>
        public bool TokenIsValid(ActivationToken activationToken)
        {
            // No token, return invalid.
            if (activationToken == null)
            {
                return false;
            }

            if (activationToken.IsValidForCurrentUser() == false)
            {
                return false;
            }

            // If RDP/Citrix session, return invalid
            if (activationToken.LicenseType == Services.Shared.Models.Activation.LicenseType.Session)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends an empty-code request through the TalbeTia provider's activation client. Any
        /// exception is passed to ErrorHandler and yields false, so Activate can fall back to
        /// code-based activation.
        /// </summary>
        private bool TryActivateViaServiceTier(out Services.Shared.Models.Activation.ActivationToken token)
        {
            // An out parameter must be assigned on every path, including the exception path.
            token = null;
            try
            {
                var activationRequest = GetActivationRequest(Guid.Empty);
                using (var client = TalbeTia.TelrirexSettingsServiceClientProvider.Instance.GetActivationServiceClient())
                {
                    var response = client.Activate(new Services.Shared.Models.Activation.Activate(activationRequest.ToString()));
                    token = Services.Shared.Models.Activation.ActivationToken.Parse(response.Data);

                    // On false the parsed token stays assigned, but Activate ignores it.
                    if (token.UnlicensedReason == UnlicensedReason.InvalidActivationCode)
                    {
                        // Force client activation.
                        return false;
                    }

                    JetSettings.Instance.ActivateViaServiceTier = true;
                    // Saving the flag makes later calls skip the direct JSON client.
                    JetSettings.Instance.Save(false);
                    return true;
                }
            }
            catch (Exception ex)
            {
                TalbeTia.ErrorHandler.Handle(ex);
            }

            return false;
        }
    }
}
