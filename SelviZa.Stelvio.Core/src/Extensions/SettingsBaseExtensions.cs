/*
 * Helpers on settings objects. Export lets a settings type supply its own export or otherwise
 * clears fields marked sensitive. Validation requires a non-blank Id and Name.
 */
namespace SelviZa.Stelvio.Core.Extensions
{
    using System;
    using System.Collections.Generic;
    using SelviZa.Stelvio.Core.Configuration;

    public static class SettingsBaseExtensions
    {
        private const string ERROR_ARGUMENT_EXCEPTION = "{0}.{1} cannot be empty.";

        public static void Export(this SettingsBase settings)
        {
			if (settings == null)
				throw new ArgumentNullException(nameof(settings));

			// A type implementing IExportable takes full control of export, so SensitiveAttribute
			// clearing is skipped for it.
			if (settings is IExportable exportable)
                exportable.Export();
            else
                SensitiveAttribute.ClearSensitiveFields(settings);
        }

        /// <summary>
        /// Calls the callback only when the key is present, so a missing key leaves the target
        /// untouched.
        /// </summary>
        public static void TryGetValue(this IDictionary<string, string> map, string key,
            Action<string> successCallback)
        {
            if (map.TryGetValue(key, out var value))
            {
                successCallback(value);
            }
        }

        public static void Validate(this SettingsBase settings)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            // Id is checked before Name, so when both are blank the error is "settings.Id cannot
            // be empty."
            settings.ValidateId();
            settings.ValidateName();
        }

        private static void ValidateId(this SettingsBase settings)
        {
            if (string.IsNullOrWhiteSpace(settings.Id))
                throw new ArgumentException(string.Format(ERROR_ARGUMENT_EXCEPTION, nameof(settings), nameof(settings.Id)), nameof(settings));
        }

        private static void ValidateName(this SettingsBase settings)
        {
            if (string.IsNullOrWhiteSpace(settings.Name))
                throw new ArgumentException(string.Format(ERROR_ARGUMENT_EXCEPTION, nameof(settings), nameof(settings.Name)), nameof(settings));
        }
    }
}
