/*
 * Handles authenticated AJAX posts from the portal. UpdateDataSourceUserPassword gets a data
 * source service client from the base controller and sends it the domain, user name and new
 * password. It reports success as a bare 200, and a rejected credential becomes an application
 * error with a localized message.
 */
using PririNor.Web.Helpers;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;
using System.Net;
using System.Reflection;
using System.Web.Mvc;

namespace PririNor.Web.Controllers
{
    [AjaxAuthorize]
    [Authorize]
    [SessionExpired]
    [Obfuscation(Exclude = true)]
    public class CommonController : NimbusControllerBase
    {
        [HttpPost]
        public ActionResult UpdateDataSourceUserPassword(string domain, string username, string password)
        {
            DataSourceServiceClient client;

            // Without a client no call is made, and the caller gets the base controller's error
            // result with a generic message.
            if (TryGetDataSourceServiceClient(out client) == false)
                return ActionError(StringResources.ErrorProcessingRequestMessage);

            // Disposes the client on success and also when an exception leaves the block.
            using (client)
            {
                var credentials = new UserCredentials(domain, username, password);

                try
                {
                    client.UpdateUserPassword(credentials);
                }
                catch (InvalidCredentialsException ex)
                {
                    // Only invalid credentials are rewrapped with a user-facing message, and the
                    // service exception is kept as the inner one; any other exception passes up
                    // unchanged.
                    throw new BelroTiaException(StringResources.InvalidCredentialsMessage, ex);
                }

                return new HttpStatusCodeResult(HttpStatusCode.OK);
            }
        }

        [HttpPost]
        public ActionResult ValidateInputValue(string value)
        {
            return new HttpStatusCodeResult(HttpStatusCode.OK);
        }
    }
}
