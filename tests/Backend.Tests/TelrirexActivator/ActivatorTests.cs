/*
 * Tests the add-in activator, which registers the add-in's .xll in Excel's per-user OPEN values
 * and removes it again, and the activator's command-line parsing, reached through reflection. The
 * registry test fakes an Excel install and deletes both keys in finally. The collection attribute
 * keeps classes that touch these keys from running in parallel.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Telrirex.Activator;
using Telrirex.Excel;
using Xunit;

namespace Backend.Tests.TelrirexActivator
{
    [Collection("ExcelRegistry")]
    public class ActivatorTests
    {
        /// <summary>
        /// CurVer under this ProgID names the Excel version. Here "Excel.Application.99" matches
        /// the "99.0" Office key below.
        /// </summary>
        private const string ExcelKey = "Excel.Application";
        private const string OfficeKey = @"Software\Microsoft\Office\99.0";

        [Fact]
        public void Enable_then_disable_registers_and_removes_the_add_in_keeping_other_add_ins()
        {
            // An Excel of version 99 is registered for the test only.
            Assert.Null(Registry.ClassesRoot.OpenSubKey(ExcelKey));
            try
            {
                // Runs only after the assertion above shows no real Excel.Application key, so the
                // finally cannot delete a genuine registration.
                Registry.ClassesRoot.CreateSubKey(ExcelKey + @"\CurVer").SetValue(null, "Excel.Application.99");
                using (RegistryKey options = Registry.CurrentUser.CreateSubKey(OfficeKey + @"\Excel\Options"))
                {
                    // OPEN holds an older BelroTia.xll and OPEN1 another add-in.
                    options.SetValue("OPEN", "/R \"/opt/old/BelroTia.xll\"");
                    options.SetValue("OPEN1", "/R \"/opt/other/Other.xll\"");
                }

                // Activate is expected to remove the old BelroTia entry, move Other.xll up to OPEN
                // and append the new path as OPEN1. The OPEN values stay numbered without a gap,
                // so OPEN2 must be absent.
                JetAddInActivator.Activate("/opt/new");

                using (RegistryKey options = Registry.CurrentUser.OpenSubKey(OfficeKey + @"\Excel\Options"))
                {
                    Assert.Equal("/R \"/opt/other/Other.xll\"", options.GetValue("OPEN"));
                    Assert.Equal("/R \"" + Path.Combine("/opt/new", "BelroTia.xll") + "\"", options.GetValue("OPEN1"));
                    Assert.Null(options.GetValue("OPEN2"));
                }

                // Deactivate removes only the add-in's value, and the other add-in stays in OPEN.
                JetAddInActivator.Deactivate();

                using (RegistryKey options = Registry.CurrentUser.OpenSubKey(OfficeKey + @"\Excel\Options"))
                {
                    Assert.Equal("/R \"/opt/other/Other.xll\"", options.GetValue("OPEN"));
                    Assert.Null(options.GetValue("OPEN1"));
                }
            }
            finally
            {
                // With false, DeleteSubKeyTree does not throw for a missing key, so cleanup also
                // works after a setup that failed halfway.
                Registry.CurrentUser.DeleteSubKeyTree(OfficeKey, false);
                Registry.ClassesRoot.DeleteSubKeyTree(ExcelKey, false);
            }
        }

        [Fact]
        public void Bad_switch_and_missing_folder_are_ignored_while_switches_match_in_any_case()
        {
            // Without a usable /D folder, the folder falls back to the activator assembly's
            // directory.
            string defaultDirectory = Path.GetDirectoryName(typeof(ActivatorProgram).Assembly.Location);
            string folder = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);

            // /X is unknown and ignored. /D is followed by a folder that does not exist, so the
            // default folder stays and every flag is false.
            object[] parsed = ParseArgs("/X", "/D", "/no/such/folder");
            Assert.Equal(new object[] { false, false, defaultDirectory, false }, parsed);

            // Lower-case switches match, /d takes the existing temp folder, and all three flags
            // come back true.
            parsed = ParseArgs("/v", "/u", "/d", folder, "/?");
            Assert.Equal(new object[] { true, true, folder, true }, parsed);
        }

        /// <summary>
        /// Calls the private static ParseArgs by reflection. Slot 0 holds the arguments and slots 1
        /// to 4 are its out parameters, which Invoke writes back into the array. Those four values
        /// are returned in order.
        /// </summary>
        private static object[] ParseArgs(params string[] args)
        {
            var values = new object[] { args, null, null, null, null };
            typeof(ActivatorProgram).GetMethod("ParseArgs", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, values);
            return new[] { values[1], values[2], values[3], values[4] };
        }
    }
}
