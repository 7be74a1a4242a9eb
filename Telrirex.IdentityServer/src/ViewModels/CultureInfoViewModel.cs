/*
 * A culture's name and its native display name, filled in by LoginViewModel.
 */
namespace Telrirex.IdentityServer.ViewModels
{
    public class CultureInfoViewModel
    {
        public string Name { get; set; }

        public string NativeName { get; set; }
    }
}
