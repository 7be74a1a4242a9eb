using System;
using Microsoft.Win32;
using GartaDex;

namespace TalbeTia.UI.Windows
{
    /// <summary>
    /// Small values a window keeps between sessions (a column choice, a selection), stored per user
    /// under the product's registry key, one subkey per window type.
    /// </summary>
    public static class JetWindowSettings
    {
        private static string GetKeyPath(JetWindow window) => EnvironmentUtility.BelroTiaSubKey + @"\Windows\" + window.GetType().Name;

        /// <summary>
        /// Reads a stored value; false (and 0) when none is stored.
        /// </summary>
        public static bool TryGetSettingValue(this JetWindow window, string key, out int value)
        {
            using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(GetKeyPath(window)))
            {
                object stored = registryKey?.GetValue(key);
                value = stored == null ? 0 : Convert.ToInt32(stored);
                return stored != null;
            }
        }

        /// <summary>
        /// Stores a value; a value already stored is kept unless <paramref name="overwrite"/> is true.
        /// </summary>
        public static void SaveSettingValue(this JetWindow window, string key, int value, bool overwrite)
        {
            using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(GetKeyPath(window)))
            {
                if (overwrite || registryKey.GetValue(key) == null)
                {
                    registryKey.SetValue(key, value, RegistryValueKind.DWord);
                }
            }
        }
    }
}
