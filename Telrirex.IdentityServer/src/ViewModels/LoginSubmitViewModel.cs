/*
 * Form data posted by the login page. Username, Password and Culture are required, so model
 * validation fails when any of them is missing or empty.
 */
using System.ComponentModel.DataAnnotations;

namespace Telrirex.IdentityServer.ViewModels
{
    public class LoginSubmitViewModel
    {
        public string Domain { get; set; }

        [Required]
        public string Username { get; set; }

        [Required]
        public string Password { get; set; }

        [Required]
        public string Culture { get; set; }

        public string ReturnUrl { get; set; }

        public bool OverrideOffice365Link { get; set; }
    }
}
