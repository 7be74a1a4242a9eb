/*
 * Implements the cloud-financials product: the constructor prepares a data-source initializer, and
 * Setup uses it to create the data source. Activation builds a request from the Office 365 tenant
 * ID and email address held in TelrirexSettings. Activate sends that request as text to the
 * activation service and parses the reply into an ActivationToken. TokenIsValid checks a token
 * against the current user, the license type and the same tenant ID, so a token only passes while
 * the settings hold the tenant it was issued for.
 */
using TalbeTia;
using Telrirex.Services.Shared.Models.Activation;
using Telrirex.Services.Shared;
using TalbeTia.UI;
using GartaDex;
using Telrirex.Licensing.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Licensing;
using ServiceStack.ServiceClient.Web;
using System;
using System.Windows;
using Telrirex.Framework;
using Telrirex.Data;
using ActivationRequest = Telrirex.Services.Shared.Models.Activation.ActivationRequest;
using TelrirexLogger = GartaDex.TelrirexLogger;

namespace Telrirex.Framework
{
    internal class BelroTiaFinancialsProduct : IProduct
    {
        private const string ActivationUrl = "https://cloudactivation.example";
        public BelroTiaFinancialsProduct(Telrirex.Data.Shared.Nav.IOffice365AuthenticationProvider authenticationProvider = null, Action<NavWebServiceDataSourceInfo> loadCompany = null)
        {
            // Both arguments default to null and are handed to the initializer unchanged.
            Initializer = new BusinessCentralDataSourceInitializer(authenticationProvider, loadCompany);
        }
        private BusinessCentralDataSourceInitializer Initializer { get; }
        public EditionType Edition => EditionType.CloudFinancials;
        public void Setup()
        {
            TelrirexLogger.Instance.Log(() => $"Setting up {nameof(BelroTiaFinancialsProduct)}");
            try
            {
                Initializer.CreateDataSource();
            }
            catch (Exception e)
            {
                // Failures are not rethrown; ShowNextError is set first, then the exception goes
                // to ErrorHandler and Setup returns normally.
                ErrorHandler.ShowNextError = true; ErrorHandler.Handle(e);
            }
        }

        public ActivationRequest GetActivationRequest(Guid activationCode = default(Guid))
        {
            TelrirexLogger.Instance.Log();

            // A missing or non-GUID tenant ID is logged, then Setup runs before the setting is
            // read again below.
            if (!Guid.TryParse(TelrirexSettings.Instance.Office365TenantId, out var activationID))
            {
                TelrirexLogger.Instance.Log(() => "Could not load the tenant ID from TelrirexSettings: " + (TelrirexSettings.Instance.Office365TenantId ?? "NULL"));
                Setup();
            }

            string username = TelrirexSettings.Instance.Office365EmailAddress;
            // Reads the setting again after any Setup call; Guid.Parse throws if the value is
            // still null or not a GUID.
            activationID = Guid.Parse(TelrirexSettings.Instance.Office365TenantId);

            // The tenant GUID becomes the request's activation ID, and the email address becomes
            // the user name.
            return new ActivationRequest(activationID, true, EnvironmentUtility.Build, null, "", "", username, "");
        }

        public ActivationToken Activate(Guid activationCode = default(Guid))
        {
            TelrirexLogger.Instance.Log();

            var request = GetActivationRequest(default(Guid));
            var client = new JsonServiceClient(ActivationUrl);
            // The request travels as its ToString form, and the token is parsed from the
            // response's Data.
            var response = client.Send<ActivateResponse>(new Activate(request.ToString()));
            var output = ActivationToken.Parse(response.Data);
            return output;
        }
        public LicenseInfoToken GetLicenseInfo(Guid activationCode)
        {
            return new LicenseInfoToken();
        }
        public bool TokenIsValid(ActivationToken activationToken)
        {
            // Checks run in order and the first failure makes the token invalid.
            bool valid = true;

            if (activationToken == null)
            {
                valid = false;
            }
            else if (activationToken?.IsValidForCurrentUser() != true)
            {
                valid = false;
            }
            else if (activationToken?.LicenseType != LicenseType.CloudFinancials)
            {
                valid = false;
            }
            else if (!Guid.TryParse(TelrirexSettings.Instance.Office365TenantId, out var tenantID) || activationToken?.Code != tenantID)
            {
                valid = false;
            }

            if(valid)
            {
                TelrirexLogger.Instance.Log(() => $"Token is valid for user.");
                return true;
            }

            TelrirexLogger.Instance.Log(() => $"Token is not valid for user.");
            return false;
        }

    }
}
