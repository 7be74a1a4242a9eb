using GartaDex.Resources;

using System;

namespace Telrirex.Framework.ViewModels
{
    /// <summary>
    /// ViewModel for the TelrirexFinancialsRenewWindow.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class TelrirexFinancialsRenewWindowViewModel
    {
        public TelrirexFinancialsRenewWindowViewModel(bool expired)
        {
            // The same dialog covers both an expired subscription and one about to expire; this
            // flag picks the message.
            this.Expired = expired;
        }

        /// <summary>
        /// Gets a value indicating whether the subscription has expired or is 
        /// close to expiring.
        /// </summary>
        public bool Expired { get; }
        /// <summary>
        /// Gets the main text that displays that subscription state.
        /// </summary>
        public string ExpirationMessage
        {
            get
            {
                // Only the headline depends on Expired; the title, renew and thank-you texts are
                // identical in both states.
                return this.Expired
                    ? StringResources.TelrirexFinancialsRenewWindowSubscriptionExpiredMessage
                    : StringResources.TelrirexFinancialsRenewWindowSubscriptionExpiringMessage;
            }
        }
        /// <summary>
        /// Gets the text that describes the actions to take to renew.
        /// </summary>
        public string RenewMessage { get; } = string.Format(StringResources.TelrirexFinancialsRenewWindowRenewMessageV2, Environment.NewLine, "Telrirex Reports Financials");
        /// <summary>
        /// Gets the text to show when the actions to renew are complete.
        /// </summary>
        public string RenewThankYouMessage { get; } = string.Format(StringResources.TelrirexFinancialsRenewWindowThankYouMessageV2, "Telrirex Reports Financials");
        /// <summary>
        /// Gets the window title text.
        /// </summary>
        public string WindowTitle { get; } = string.Format(StringResources.TelrirexFinancialsRenewWindowTitleV2, "Telrirex Reports Financials");
    }
}
