/*
 * Account-linking page text: an error message and the two login usernames involved.
 */
namespace Telrirex.IdentityServer.ViewModels
{
    public class LinkAccountViewModel
    {
        public string ErrorMessage { get; set; }

        public string ExistingLoginUsername { get; set; }

        public string CurrentLoginUsername { get; set; }
    }
}
