using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using TalbeTia;

namespace Telrirex.Excel
{
    /// <summary>
    /// Enables and disables the add-in for the current user in the installed Excel. Excel loads at
    /// start-up the files named by the OPEN, OPEN1, OPEN2 … values of its Options key, read in order
    /// up to the first missing one.
    /// </summary>
    internal static class JetAddInActivator
    {
        private const string OptionsKeyFormat = @"Software\Microsoft\Office\{0}.0\Excel\Options";
        private const string OpenValueName = "OPEN";
        private const string OpenEntryFormat = "/R \"{0}\"";

        /// <summary>
        /// Registers the add-in file (BelroTia.xll) of the directory to be opened by Excel; an entry
        /// for the add-in from another directory is replaced.
        /// </summary>
        public static void Activate(string directory)
        {
            string entry = string.Format(CultureInfo.InvariantCulture, OpenEntryFormat, Path.Combine(directory, RibbonInfo.XllName));
            using (RegistryKey key = OpenOptionsKey())
            {
                List<string> entries = ReadOpenEntries(key);
                int count = entries.Count;
                entries.RemoveAll(IsJetAddInEntry);
                entries.Add(entry);
                WriteOpenEntries(key, entries, count);
            }
        }

        /// <summary>
        /// Removes the add-in's entries, so that Excel no longer opens it; the other add-ins keep their order.
        /// </summary>
        public static void Deactivate()
        {
            using (RegistryKey key = OpenOptionsKey())
            {
                List<string> entries = ReadOpenEntries(key);
                int count = entries.Count;
                if (entries.RemoveAll(IsJetAddInEntry) > 0)
                {
                    WriteOpenEntries(key, entries, count);
                }
            }
        }

        private static RegistryKey OpenOptionsKey()
        {
            int version = ExcelApplication.OfficeMajorVersion;
            if (version == 0)
            {
                throw new InvalidOperationException("No installed version of Excel was found.");
            }

            return Registry.CurrentUser.CreateSubKey(string.Format(CultureInfo.InvariantCulture, OptionsKeyFormat, version));
        }

        private static List<string> ReadOpenEntries(RegistryKey key)
        {
            var entries = new List<string>();
            for (int i = 0; key.GetValue(GetOpenValueName(i)) is string entry; i++)
            {
                entries.Add(entry);
            }

            return entries;
        }

        /// <summary>
        /// Writes the entries as OPEN, OPEN1 … and deletes the values left over from the previous count.
        /// </summary>
        private static void WriteOpenEntries(RegistryKey key, List<string> entries, int previousCount)
        {
            for (int i = 0; i < Math.Max(entries.Count, previousCount); i++)
            {
                if (i < entries.Count)
                {
                    key.SetValue(GetOpenValueName(i), entries[i]);
                }
                else
                {
                    key.DeleteValue(GetOpenValueName(i), false);
                }
            }
        }

        private static string GetOpenValueName(int index)
        {
            return index == 0 ? OpenValueName : OpenValueName + index.ToString(CultureInfo.InvariantCulture);
        }

        private static bool IsJetAddInEntry(string entry)
        {
            return RibbonInfo.IsTelrirexXllLink(entry.Trim().TrimEnd('"'));
        }
    }
}
