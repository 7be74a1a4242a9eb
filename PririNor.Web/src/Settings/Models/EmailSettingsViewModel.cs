using PririNor.Web.Helpers;
using GartaDex.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace PririNor.Web.Areas.Settings.Models
{
    [Obfuscation(Exclude = true)]
    public class EmailSettingsViewModel : SettingsViewModelBase, IValidatableObject
    {
        public EmailSettingsViewModel() : base()
        {
        }

        public EmailSettingsViewModel(string partialViewName)
            : base(partialViewName)
        {
        }

        /// <summary>
        ///     Gets / Sets the Server Address.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        ///     Gets / Sets the Port used for the server.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        ///     Gets / Sets the amount of time in seconds before send an email is considered timed out.
        /// </summary>
        public int SendTimeout { get; set; }

        /// <summary>
        ///     Gets / Sets whether to send email using SSL or not.
        /// </summary>
        public bool UseSsl { get; set; }

        /// <summary>
        ///     Gets / Sets the default from address.
        /// </summary>
        [EmailAddress]
        public string FromEmailAddress { get; set; }

        /// <summary>
        ///     Gets / Sets the username.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        ///     Gets / Sets the account password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        ///     Gets/sets if the SMTP Password is set to a non-empty value.
        /// </summary>
        public bool HasPassword { get; set; }

        public bool IsSmtpConfigured { get; set; }

        /// <summary>
        ///     Determines whether the specified object is valid.
        /// </summary>
        /// <param name="validationContext">The validation context.</param>
        /// <returns>A collection that holds failed-validation information.</returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // The range checks run only for admins, and other users get no results, so
            // out-of-range values pass. Because this is an iterator, the current user is read only
            // when the results are enumerated.
            if (SessionWrapper.CurrentUser.IsAdmin)
            {
                // Port must lie in the TCP range 1 to 65535; zero, the default for an unset int,
                // is rejected.
                if (Port < 1 || Port > 65535)
                {
                    // The member name ties the message to the Port field.
                    yield return
                        new ValidationResult(StringResources.PortValidationMessage, new[] { "Port" });
                }

                // The timeout is in seconds and may be 0 up to 21600, which is six hours (6 ×
                // 3600).
                if (SendTimeout < 0 || SendTimeout > 21600)
                {
                    yield return
                        new ValidationResult(StringResources.SendTimeoutValidationMessage,
                            new[] { "SendTimeout" });
                }
            }
        }
    }
}
