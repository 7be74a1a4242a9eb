using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using GartaDex;

namespace Telrirex.Word
{
    /// <summary>
    /// The logic used to not only manually load the Word Add-in upon successful installation of the product,
    /// but also enable it for use. The logic here is all within the relevant Microsoft documentation.
    /// </summary>
    static class WordAddInLoader
    {
        #region Constants

        const string OfficeRegistryPath = @"Software\Microsoft\Office";

        const string WordAddinsPath = @"Word\Addins";

        const string JetWordAddInId = "Jet.Word";

        const string LoadBehaviorValueName = "LoadBehavior";

        /// <summary>
        /// The load behavior value necessary to tell Word to load the Add-In and make it available for use
        /// </summary>
        const int EnableAddInRegistryValue = 3;

        #endregion //Constants

        #region Public Methods

        /// <summary>
        /// Loads the Word Add-In by writing the registry entries needed for the Resource Center, as well as tells Word to load and enable the Add-In just installed
        /// </summary>
        public static void Load()
        {
            // The Office key is opened writable, or created when absent. CreateSubKey opens
            // Word\Addins, or creates it when absent.
            using (RegistryKey officeKey = Registry.CurrentUser.CreateSubKey(OfficeRegistryPath))
            using (RegistryKey addinsKey = officeKey.CreateSubKey(WordAddinsPath))
            {
                // A first install writes the full registration. Otherwise only LoadBehavior is
                // rewritten, so the existing FriendlyName and Manifest are kept.
                if (!addinsKey.GetSubKeyNames().Contains(JetWordAddInId))
                    RegisterWordAddIn(addinsKey);
                else
                {
                    using (RegistryKey addinKey = addinsKey.OpenSubKey(JetWordAddInId, true))
                    {
                        // LoadBehavior is written as a DWORD, because Word reads that value as a
                        // number.
                        addinKey.SetValue(LoadBehaviorValueName, EnableAddInRegistryValue, RegistryValueKind.DWord);
                    }
                }
            }
        }

        #endregion //Public Methods

        #region Private Methods

        /// <summary>
        /// Sets the Word Add-In's registry details to enable it within Word, and to make the details displayable within the Resource Center
        /// </summary>
        private static void RegisterWordAddIn(RegistryKey addinsKey)
        {
            // Manifest is the folder of this assembly plus the .vsto file name, with the
            // "|vstolocal" suffix stored as part of the value.
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            codeBase = System.IO.Path.GetDirectoryName(new System.Uri(codeBase).LocalPath);
            codeBase += @"\Jet.Word.vsto|vstolocal";

            using (RegistryKey jetWordKey = addinsKey.CreateSubKey(JetWordAddInId))
            {
                // The edition text is the name Word shows for the add-in.
                jetWordKey.SetValue("FriendlyName", ProductManager.Instance.Edition);
                jetWordKey.SetValue(LoadBehaviorValueName, EnableAddInRegistryValue, RegistryValueKind.DWord);
                jetWordKey.SetValue("Manifest", codeBase);
            }
        }
    }
    #endregion
}
