/*
 * Builds a JetFrontHost for a NAV version after settling two folders. The temp folder is the
 * caller's, which must exist and be local, or else the system temp path. The C/Front folder is the
 * caller's if it is valid; otherwise GetCFrontDirectory picks one. It tries the registered COM
 * installation when its CFRONT.DLL matches the version exactly, then a bundled JetFront\<build>
 * folder beside the executing assembly named by GetCFrontBuild, then the registered installation
 * anyway. If the host throws BelroTiaException, the registered folder is tried once unless it was
 * already the one used.
 */
using Telrirex.Data.Nav.CFront;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Telrirex.Data.Nav
{
    internal static class JetFrontFactory
    {
        /// <summary>
        /// Throws ArgumentException for a bad temp folder and InvalidOperationException when no
        /// C/Front folder can be found or the registry cannot be read. It rethrows
        /// BelroTiaException when no retry applies.
        /// </summary>
        public static IJetFront CreateJetFront(NavVersionInfo finVersion, NavisionDriverType driverType,
            string cfrontDirectory, string cfrontTempFilesDirectory, bool useAppDomain)
        {
            JetLogger.Instance.Log();

            // A null or empty temp path falls back to the system temp folder. A given path is
            // never created here, so it must already exist and pass FileUtility.PathIsLocal.
            if (string.IsNullOrEmpty(cfrontTempFilesDirectory))
            {
                cfrontTempFilesDirectory = Path.GetTempPath();
            }
            else if (!Directory.Exists(cfrontTempFilesDirectory) || !FileUtility.PathIsLocal(cfrontTempFilesDirectory))
            {
                throw new ArgumentException("The TEMP directory must exist and be on the local file system.");
            }

            // GetCFrontDirectory sets this to true when it picked the registry folder, so the
            // catch below does not retry that same folder.
            var installationDirectoryUsed = false;
            var baseDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // A path to a file, such as the DLL itself, is accepted and reduced to its folder
            // before validation.
            if (File.Exists(cfrontDirectory))
            {
                cfrontDirectory = Path.GetDirectoryName(cfrontDirectory);
            }
            // The caller's folder is used only if JetFront.CFrontDirectoryIsValid accepts it;
            // otherwise it is silently replaced.
            if (string.IsNullOrEmpty(cfrontDirectory) ||
                !JetFront.CFrontDirectoryIsValid(cfrontDirectory))
            {
                cfrontDirectory = GetCFrontDirectory(baseDirectory, finVersion, out installationDirectoryUsed);
            }
            JetLogger.Instance.Log(() => $"C/Front directory: {cfrontDirectory}");
            try
            {
                // If the host fails with BelroTiaException and the registered installation folder
                // was not already tried, it is tried once; otherwise the exception is rethrown.
                return new JetFrontHost(cfrontDirectory, cfrontTempFilesDirectory, driverType, useAppDomain);
            }
            catch (BelroTiaException)
            {
                if (!installationDirectoryUsed)
                {
                    // This may return an empty string when no COM registration exists, and then
                    // the original exception is rethrown.
                    cfrontDirectory = GetCFrontInstallationDirectory();
                    if (!string.IsNullOrEmpty(cfrontDirectory))
                    {
                        return new JetFrontHost(cfrontDirectory, cfrontTempFilesDirectory, driverType, useAppDomain);
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Maps a NAV version to the name of a bundled subfolder under JetFront, so that ranges of
        /// builds within one major version share one library set. For major 6, build 30000 is not
        /// below 29626 but is below 32012, giving "29626". Build 33000 gives "32012", 40000 gives
        /// "33929", and anything below 27808 gives "27808". Majors other than 4, 5 and 6 use the
        /// build number itself.
        /// </summary>
        private static string GetCFrontBuild(NavVersionInfo finVersion)
        {
            var major = finVersion.MajorVersion;
            switch (major)
            {
                case 4:
                    if (finVersion.Build >= 23099)
                    {
                        return "25202";
                    }
                    return "21666";
                case 5:
                    if (finVersion.Build >= 26084)
                    {
                        return "26084";
                    }
                    return "25359";
                case 6:
                    if (finVersion.Build >= 27808)
                    {
                        if (finVersion.Build < 29626)
                        {
                            return "27808";
                        }
                        if (finVersion.Build < 32012)
                        {
                            return "29626";
                        }
                        if (finVersion.Build >= 33929)
                        {
                            return "33929";
                        }
                        return "32012";
                    }
                    return "27808";
                default:
                    return finVersion.Build.ToString();
            }
        }

        /// <summary>
        /// Prefers the registered installation only when its CFRONT.DLL has the same major version
        /// and build as finVersion. A registered folder with any other build is passed over in
        /// favour of the bundled folder.
        /// </summary>
        private static string GetCFrontDirectory(string baseDirectory, NavVersionInfo finVersion,
            out bool isInstallDirectory)
        {
            isInstallDirectory = false;
            var installDir = GetCFrontInstallationDirectory();
            if (!string.IsNullOrEmpty(installDir) && JetFront.CFrontDirectoryIsValid(installDir))
            {
                var installDll = Path.Combine(installDir, "CFRONT.DLL");
                if (File.Exists(installDll))
                {
                    var installedVersion = new NavVersionInfo(installDll);
                    if (finVersion.MajorVersion == installedVersion.MajorVersion &&
                        finVersion.Build == installedVersion.Build)
                    {
                        isInstallDirectory = true;
                        return installDir;
                    }
                }
            }
            // For example, major 4 with build 23099 or later resolves to <assembly
            // folder>\JetFront\25202.
            var directory = Path.Combine(baseDirectory, "JetFront");
            directory = Path.Combine(directory, GetCFrontBuild(finVersion));
            // If the bundled folder is missing or invalid, the registered folder is returned with
            // no validation or version check. It is flagged as the install folder, so the caller
            // will not retry it.
            if (!JetFront.CFrontDirectoryIsValid(directory))
            {
                directory = GetCFrontInstallationDirectory();
                if (string.IsNullOrEmpty(directory))
                {
                    throw new InvalidOperationException("A valid directory containing the necessary C/Front libraries could not be found.");
                }
                isInstallDirectory = true;
            }
            return directory;
        }

        /// <summary>
        /// Finds the folder of the COM server registered for the CFRONT.CFRONTCtrl.1 ProgID. It
        /// reads the CLSID from that key's default value, then the InProcServer32 default value
        /// under that CLSID, and returns that path's directory. Any missing key or empty value
        /// yields an empty string rather than an exception.
        /// </summary>
        private static string GetCFrontInstallationDirectory()
        {
            var directory = string.Empty;
            try
            {
                var key = Registry.ClassesRoot.OpenSubKey(@"CFRONT.CFRONTCtrl.1\CLSID");
                if (key != null)
                {
                    var clsId = Convert.ToString(key.GetValue(string.Empty));
                    if (!string.IsNullOrEmpty(clsId))
                    {
                        key = Registry.ClassesRoot.OpenSubKey($"CLSID\\{clsId}\\InProcServer32");
                        if (key != null)
                        {
                            var inProcServer = Convert.ToString(key.GetValue(string.Empty));
                            if (!string.IsNullOrEmpty(inProcServer))
                            {
                                directory = Path.GetDirectoryName(inProcServer);
                            }
                        }
                    }

                    key?.Close();
                }
            }
            catch (System.Security.SecurityException exc)
            {
                // Only SecurityException is translated; any other registry error propagates
                // unchanged.
                throw new InvalidOperationException("The C/Front registry keys could not be read because access was denied.", exc);
            }
            return directory;
        }
    }
}
