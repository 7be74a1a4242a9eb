/*
 * Wraps an IdentityServer4 ErrorMessage so a view can display it.
 */
using IdentityServer4.Models;

namespace Telrirex.IdentityServer.ViewModels
{
    public class ErrorViewModel
    {
        public ErrorMessage Error { get; set; }
    }
}
