/*
 * Turns an activation token's unlicensed reason into a user-facing message from string resources.
 * The extension method chooses the reason, then hands it to a private switch that maps each known
 * reason to its message. Where the message needs them, the switch fills in the activation code,
 * the edition and the last supported version.
 */
using System.Reflection;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Licensing.Shared
{
    [Obfuscation(Exclude = true)]
    internal static class ActivationTokenExtensions
    {
        public static string GetUnlicensedMessage(this ActivationToken token)
        {
            // The reason on the CspTerminalType.All feature set is used only when the token's own
            // reason is the default value and such an entry exists.
            if ((token.UnlicensedReason == default) && 
                token.JetCspLicensedFeatures.TryGetValue((int)CspTerminalType.All, out var evalFeatures))
            {
                // The token is not passed here, so a message that needs the code or version
                // formats that value as empty.
                return GetUnlicensedMessage(((UnlicensedReason)evalFeatures.UnlicensedReason));
            }

            return GetUnlicensedMessage(token.UnlicensedReason, token);
        }

        private static string GetUnlicensedMessage(UnlicensedReason unlicensedReason, ActivationToken token = null)
        {
            switch (unlicensedReason)
            {
                case UnlicensedReason.Expired:
                    return StringResources.ExpiredUnlicensedMessage;
                case UnlicensedReason.InvalidActivationCode:
                    return string.Format(StringResources.InvalidActivationCodeUnlicensedMessage, token?.Code);
                case UnlicensedReason.InvalidDomain:
                    return StringResources.InvalidDomainUnlicensedMessage;
                case UnlicensedReason.UnsupportedVersion:
                    return string.Format(StringResources.UnsupportedVersionUnlicensedMessage,
                        ProductManager.Instance.Edition, token?.LastSupportedVersion);
                case UnlicensedReason.NoConnectorsConfigured:
                    return StringResources.NoConnectorsConfiguredUnlicensedMessage;
                case UnlicensedReason.NoViewersRemaining:
                    return string.Format(StringResources.NoViewersRemainingUnlicensedMessageV2, "Contoso Software");
                case UnlicensedReason.UnauthorizedUser:
                    return StringResources.UnauthorizedUserUnlicensedMessage;
                case UnlicensedReason.NoCspLicensesRemaining:
                    return string.Format(StringResources.NoCspLicensesRemainingMessageV2, "Contoso Software");
                    
            }

            // Reasons not matched above return an empty string.
            return string.Empty;
        }
    }
}
