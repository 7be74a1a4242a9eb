using System.Security;
using System.Security.Principal;
using GartaDex;
using Telrirex.Services.Shared.Models;

namespace TalbeTia.UI.ViewModels
{
    /// <summary>
    /// A sign-in view model whose domain is worked out from the user id (DOMAIN\user or user@domain).
    /// </summary>
    public interface IDomainViewModel
    {
        string Domain { get; set; }
    }

    /// <summary>
    /// The same for the separate multitenant application sign-in.
    /// </summary>
    public interface IMultiTenantDomainViewModel
    {
        string MultitenantDomain { get; set; }
    }

    /// <summary>
    /// A view model that takes the password typed in a PasswordBox.
    /// </summary>
    public interface IPasswordViewModel
    {
        SecureString Password { get; set; }
    }

    internal static class DomainViewModelExtensions
    {
        public static void SetDomain(this IDomainViewModel viewModel, string userId)
        {
            viewModel.Domain = GetDomain(userId);
        }

        public static void SetMultitenantDomain(this IMultiTenantDomainViewModel viewModel, string userId)
        {
            viewModel.MultitenantDomain = GetDomain(userId);
        }

        /// <summary>
        /// Older settings kept the domain apart from the user id. A stored domain is moved in front
        /// of a user id that names none (DOMAIN\user) and the separate setting is cleared.
        /// </summary>
        public static void UpgradeLegacyDomainSetting(this object viewModel, SettingValue<string> domain, SettingValue<string> userId)
        {
            if (domain == null || userId == null || string.IsNullOrEmpty(domain.Value))
            {
                return;
            }

            if (!string.IsNullOrEmpty(userId.Value) && GetDomain(userId.Value).Length == 0)
            {
                userId.Value = domain.Value + "\\" + userId.Value;
            }

            domain.Value = string.Empty;
        }

        private static string GetDomain(string userId)
        {
            return string.IsNullOrEmpty(userId) ? string.Empty : new GenericIdentity(userId).GetDomain();
        }
    }
}
