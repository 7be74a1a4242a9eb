/*
 * Renders the shared "Error" view for two cases: Index loads the IdentityServer error context for
 * the given errorId into the model, and NotFound shows the same view with an empty model and
 * status 404.
 */
using System.Threading.Tasks;
using IdentityServer4.Services;
using Telrirex.IdentityServer.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Telrirex.IdentityServer.Controllers
{
    /// <summary>
    /// The error pages: /Error (Startup's exception handler, and IdentityServer errors by errorId)
    /// and /Error/NotFound.
    /// </summary>
    [AllowAnonymous]
    public class ErrorController : Controller
    {
        private readonly IIdentityServerInteractionService myInteraction;

        public ErrorController(IIdentityServerInteractionService interaction)
        {
            myInteraction = interaction;
        }

        public async Task<IActionResult> Index(string errorId)
        {
            var model = new ErrorViewModel { Error = await myInteraction.GetErrorContextAsync(errorId) };
            return View("Error", model);
        }

        /// <summary>
        /// The new modifier hides the base Controller.NotFound(), so this action renders a page
        /// instead of returning a bare NotFoundResult.
        /// </summary>
        public new IActionResult NotFound()
        {
            // The status is set before the view is returned, so the error page is sent as 404
            // rather than the default 200.
            Response.StatusCode = 404;
            return View("Error", new ErrorViewModel());
        }
    }
}
