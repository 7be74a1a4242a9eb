using System;
using System.Globalization;
using Jet.Encryption;
using Microsoft.Win32;

namespace GartaDex
{
    /// <summary>
    /// The trial end date of the current user, kept encrypted under the product's registry key.
    /// The date is written once; later calls never move it.
    /// </summary>
    public class TelrirexTrialVersionRegistryKey
    {
        private const string TrialEndDateValueName = "TrialEndDate";

        private static TelrirexTrialVersionRegistryKey myInstance;

        public static TelrirexTrialVersionRegistryKey Instance => myInstance ?? (myInstance = new TelrirexTrialVersionRegistryKey());

        /// <summary>
        /// Encryption index of the values kept under SoftwareKey.
        /// </summary>
        public ulong Index => 0x5452494150454E44UL;

        public string SoftwareKey => EnvironmentUtility.BelroTiaSubKey;

        /// <summary>
        /// The recorded end date in UTC, or DateTime.MinValue when none is recorded or it cannot
        /// be read.
        /// </summary>
        public DateTime GetTrialVersionEndDate()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(SoftwareKey))
                {
                    var cipher = key?.GetValue(TrialEndDateValueName) as string;
                    if (string.IsNullOrEmpty(cipher))
                        return DateTime.MinValue;
                    return DateTime.ParseExact(cipher.Decrypt(Index), "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
            }
            catch (Exception exception)
            {
                JetLogger.Instance.Log(exception);
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Records an end date the given number of days from now, unless a value is recorded
        /// already (even one that cannot be read).
        /// </summary>
        public void CreateTrialVersionRegistryKeys(int days)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(SoftwareKey))
            {
                if (key.GetValue(TrialEndDateValueName) != null)
                    return;
                key.SetValue(TrialEndDateValueName, DateTime.UtcNow.AddDays(days).ToString("o", CultureInfo.InvariantCulture).Encrypt(Index));
            }
        }
    }
}
