/*
 * Calls the launcher's private LaunchExcel through reflection against a fake Office registry tree.
 * It checks that the disabled-items entry naming the add-in is removed, and that the Options key
 * gets an OPEN value loading the add-in from the launcher's directory. Excel cannot be created
 * here, so the launch is expected to throw after those registry changes. The finally block deletes
 * both keys.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using Telrirex.Application;
using Xunit;

namespace Backend.Tests.Launcher
{
    /// <summary>
    /// The tests write to shared registry keys, so they are grouped in one collection and do not
    /// overlap.
    /// </summary>
    [Collection("ExcelRegistry")]
    public class LauncherTests
    {
        private const string ExcelKey = "Excel.Application";
        /// <summary>
        /// An Office version that no real installation uses, so the test does not touch real
        /// settings.
        /// </summary>
        private const string OfficeKey = @"Software\Microsoft\Office\99.0";

        [Fact]
        public void Launching_clears_the_disabled_add_in_and_enables_it_before_starting_Excel()
        {
            try
            {
                // The CurVer value points to version 99, matching the Office key the test reads.
                Registry.ClassesRoot.CreateSubKey(ExcelKey + @"\CurVer").SetValue(null, "Excel.Application.99");
                using (RegistryKey disabled = Registry.CurrentUser.CreateSubKey(OfficeKey + @"\Excel\Resiliency\DisabledItems"))
                {
                    // Disabled items are stored as UTF-16 path bytes. Only the entry naming
                    // BelroTia.xll should be removed; B2 must stay.
                    disabled.SetValue("A1", Encoding.Unicode.GetBytes(@"C:\old\BelroTia.xll"), RegistryValueKind.Binary);
                    disabled.SetValue("B2", Encoding.Unicode.GetBytes(@"C:\other\Other.xll"), RegistryValueKind.Binary);
                }

                // Excel itself (COM) is not on this machine: the launch stops where it is created.
                var launch = typeof(ApplicationProgram).GetMethod("LaunchExcel", BindingFlags.NonPublic | BindingFlags.Static);
                // Any exception is accepted, because only the registry changes made before Excel
                // is created are checked.
                Assert.ThrowsAny<Exception>(() => launch.Invoke(null, null));

                using (RegistryKey disabled = Registry.CurrentUser.OpenSubKey(OfficeKey + @"\Excel\Resiliency\DisabledItems"))
                {
                    Assert.Equal(new[] { "B2" }, disabled.GetValueNames());
                }
                using (RegistryKey options = Registry.CurrentUser.OpenSubKey(OfficeKey + @"\Excel\Options"))
                {
                    string directory = Path.GetDirectoryName(typeof(ApplicationProgram).Assembly.Location);
                    // The OPEN value loads the add-in with /R and its quoted full path.
                    Assert.Equal("/R \"" + Path.Combine(directory, "BelroTia.xll") + "\"", options.GetValue("OPEN"));
                }
            }
            finally
            {
                // Passing false keeps cleanup from throwing when a key was never created.
                Registry.CurrentUser.DeleteSubKeyTree(OfficeKey, false);
                Registry.ClassesRoot.DeleteSubKeyTree(ExcelKey, false);
            }
        }
    }
}
