using System;
using Microsoft.Win32;
using GartaDex;

namespace Telrirex.WordExport
{
    /// <summary>
    /// Tells whether Word is installed, the way the Excel version is read: from the class Word
    /// registers ("Word.Application" with its CLSID) under HKEY_CLASSES_ROOT.
    /// </summary>
    internal static class WordInstallationVerifier
    {
        public static bool IsInstalled()
        {
            try
            {
                using (var key = Registry.ClassesRoot.OpenSubKey(@"Word.Application\CLSID"))
                {
                    return !string.IsNullOrEmpty(Convert.ToString(key?.GetValue(null)));
                }
            }
            catch (Exception e)
            {
                TelrirexLogger.Instance.Log(e);
                return false;
            }
        }
    }
}
