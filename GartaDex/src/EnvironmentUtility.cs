namespace GartaDex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.DirectoryServices.AccountManagement;
    using System.DirectoryServices.ActiveDirectory;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Security.Principal;
    using Telrirex.Encryption;
    using Microsoft.Win32;
    using Newtonsoft.Json.Linq;
    using Environment = System.Environment;

    /// <summary>
    ///     Contains utility methods for executing environment functions.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class EnvironmentUtility
    {
        /// <summary>
        ///     Registry constants.
        /// </summary>
        public const string BelroTiaSubKey = @"Software\VB and VBA Program Settings\Telrirex Reports";

        /// <summary>
        ///     App Data value.
        /// </summary>
        public const string AppDataValue = "AppData";

        /// <summary>
        ///     Local App Data value.
        /// </summary>
        public const string LocalAppDataValue = "LocalAppData";

        public const string BelroTiaMachineSubKey = @"SOFTWARE\Telrirex Reports";

        public const string PrinoRioMachineSubKey = @"SYSTEM\CurrentControlSet\Services\Telrirex.Services";

        public const string ActivationCode = "ActivationCode";

        private const string EndDateKey = "EndDate";

        private const string AnglesSupportedConnections = "AnglesSupportedConnections";

        public const string ServiceHost = "ServiceHost";

        public const string ServicePort = "ServicePort";

        public const string TelrirexHubUrl = "TelrirexHubUrl";

        public const string AuthenticationType = "AuthenticationType";

        public const string Platform = "Platform";

        public const string ServicePath = "ImagePath";

        public const string DisableLocal = "DisableLocal";

        public const string LastInstallTime = "LastInstallTime";

        private const string ReportAssistAllowedTables = "ReportAssistAllowedTables";

        private const string IsTelrirexProfessional = "IsTelrirexProfessional";

        private const string ApplicationIdKey = "applicationid";

        private const string ResourceIdKey = "ResourceId";

        private const string EPPLusLicenseKey = "LicenseKey";

        /// <summary>
        ///     Key used to decrypt the remote configuration values.
        /// </summary>
        private const ulong ConfigDecryptionKey = 0UL; // placeholder: supply the configuration decryption key

        [ThreadStatic]
        private static string myApplicationDataPath;

        [ThreadStatic]
        private static string myLocalApplicationDataPath;

        [ThreadStatic]
        private static string myCommonApplicationDataPath;

        [ThreadStatic]
        private static string myBelroTiaApplicationDataPath;

        [ThreadStatic]
        private static CultureInfo myCurrentOSCulture;

        private static bool? myIsInDomain;

        private static object IsInDomainLock { get; set; }

        private static bool? myHasInternetAccess;

        private static string myBuild;

        private static List<string> myCachedSupportedConnections;

        public const string ApplicationCacheDirectory = "Cache";

        static EnvironmentUtility()
        {
            IsInDomainLock = new object();
        }

        /// <summary>
        ///     Application Data Dir Path
        /// </summary>
        public static string ApplicationDataPath
        {
            get
            {
                return myApplicationDataPath ?? (myApplicationDataPath = Path.Combine(GetApplicationDataDirectory(), "Telrirex Reports"));
            }
        }

        /// <summary>
        ///     Local Application Data Dir Path
        /// </summary>
        public static string LocalApplicationDataPath
        {
            get
            {
                return myLocalApplicationDataPath ?? (myLocalApplicationDataPath = Path.Combine(GetLocalApplicationDataDirectory(), "Telrirex Reports"));
            }
        }

        /// <summary>
        ///     Common Application Data Dir Path
        /// </summary>
        public static string CommonApplicationDataPath
        {
            get
            {
                return myCommonApplicationDataPath ?? (myCommonApplicationDataPath = Path.Combine(
                                                           Environment.GetFolderPath(
                                                               Environment.SpecialFolder.CommonApplicationData), "Telrirex.Platform"));
            }
        }

        public static string BelroTiaApplicationDataPath
        {
            get
            {
                return myBelroTiaApplicationDataPath ?? (myBelroTiaApplicationDataPath = Path.Combine(
                                                               Environment.GetFolderPath(
                                                                   Environment.SpecialFolder.CommonApplicationData), "BelroTia"));
            }
        }

        public static bool HasInternetAccess
        {
            get
            {
                if (!myHasInternetAccess.HasValue || !myHasInternetAccess.HasValue)
                {
                    myHasInternetAccess = GetHasInternetAccess();
                }

                return myHasInternetAccess.Value;
            }
        }

        public static string Build
        {
            get
            {
                if (string.IsNullOrEmpty(myBuild))
                {
                    myBuild = Assembly.GetExecutingAssembly()
                                      .GetName()
                                      .Version.ToString();
                }

                return myBuild;
            }
        }

        /// <summary>
        ///     Gets a value determining whether or not this machine is joined to a domain.
        /// </summary>
        private static bool IsInDomain
        {
            get
            {
                lock (IsInDomainLock)
                {
                    if (!myIsInDomain.HasValue)
                    {
                        myIsInDomain = RetrieveIsInDomain();
                    }
                }

                return myIsInDomain.Value;
            }
        }

        /// <summary>
        ///     Gets the current culture used to format strings based on the operating system.  This member is used on .NET
        ///     applications to determine the current operating system culture.
        /// </summary>
        public static CultureInfo CurrentOSCulture
        {
            get { return myCurrentOSCulture ?? (myCurrentOSCulture = GetUserCultureInfo()); }
        }

        /// <summary>
        ///     Gets the physical address of all the network adapters.
        /// </summary>
        /// <returns>The MAC address.</returns>
        public static string GetMACAddress()
        {
            try
            {
                using (var managementClass = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_NetworkAdapter WHERE PhysicalAdapter = True")))
                using (var objMOC = managementClass.Get())
                {
                    if (objMOC.Count == 0)
                    {
                        return string.Empty;
                    }

                    var moEnum = objMOC.GetEnumerator();
                    return moEnum.MoveNext() ? moEnum.Current["MACAddress"].ToString() : string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        ///     Given a host name, will retrieve and return the resulting FQDN (fully qualified domain name), if unsuccessful, the
        ///     host name is simply returned.
        /// </summary>
        /// <param name="hostName">Host name to return FQDN.</param>
        /// <returns>The fully qualified domain name (or host name as a fallback).</returns>
        public static string GetFullyQualifiedDomainName(string hostName)
        {
            if (string.IsNullOrEmpty(hostName))
            {
                return string.Empty;
            }

            try
            {
                return Dns.GetHostEntry(hostName)
                          .HostName;
            }
            catch
            {
                return hostName;
            }
        }

        /// <summary>
        ///     Gets the internal IP address of the local host.
        /// </summary>
        /// <returns>The internal IP address of the local host.</returns>
        public static string GetInternalIPAddress()
        {
            foreach (var address in Dns.GetHostEntry(Dns.GetHostName())
                                       .AddressList)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return address.ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        ///     Gets the external IP address of the local host.
        /// </summary>
        /// <param name="hostName">The host name.</param>
        /// <returns>The external IP address of the local host.</returns>
        public static string GetExternalIPAddress(string hostName)
        {
            foreach (var address in Dns.GetHostAddresses(hostName))
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return address.ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        ///     Opens the registry reference to determine where we should be pulling information from.
        /// </summary>
        /// <returns>App Data Folder</returns>
        public static string GetApplicationDataDirectory()
        {
            string applicationDataDirectory = null;

            try
            {
                using (var registryKey = Registry.CurrentUser.OpenSubKey(BelroTiaSubKey))
                {
                    if (registryKey != null)
                    {
                        applicationDataDirectory = Convert.ToString(registryKey.GetValue(AppDataValue));
                    }
                }
            }
            catch
            {
                // occasionally when the user does not have permissions to CurrentUser, this will fail.
            }

            if (string.IsNullOrEmpty(applicationDataDirectory))
            {
                applicationDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }

            return applicationDataDirectory;
        }

        /// <summary>
        ///     Opens the registry reference to determine where we should be pulling information from.
        /// </summary>
        /// <returns>Local App Data Folder</returns>
        public static string GetLocalApplicationDataDirectory()
        {
            string applicationDataDirectory = null;
            try
            {
                using (var registryKey = Registry.CurrentUser.OpenSubKey(BelroTiaSubKey))
                {
                    if (registryKey != null)
                    {
                        applicationDataDirectory = Convert.ToString(registryKey.GetValue(LocalAppDataValue));
                    }
                }
            }
            catch
            {
                // occasionally when the user does not have permissions to CurrentUser, this will fail.
            }

            if (string.IsNullOrEmpty(applicationDataDirectory))
            {
                applicationDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }

            return applicationDataDirectory;
        }

        /// <summary>
        ///     Gets the display name of the current user.
        /// </summary>
        /// <returns>The Display name.</returns>
        public static string GetDisplayName(string machineName, string domain, string userName, Func<Principal> getUser)
        {
            if (IsInDomain)
            {
                using (var user = getUser.Invoke())
                {
                    return user != null ? user.DisplayName : string.Empty;
                }
            }

            return domain + "\\" + userName;
        }

        /// <summary>
        ///     Gets the principal context pertaining to the specified user.
        /// </summary>
        /// <param name="machineName">The machine name.</param>
        /// <param name="domain">The domain name.</param>
        /// <returns>The principal context.</returns>
        public static PrincipalContext GetUserPrincipalContext(string machineName, string domain)
        {
            if (IsInDomain)
            {
                return new PrincipalContext(machineName.IsEquivalentTo(domain) ? ContextType.Machine : ContextType.Domain, domain);
            }

            return null;
        }

        /// <summary>
        ///     Gets the current active directory domain context.
        /// </summary>
        /// <returns>The principal context for the active directory domain context.</returns>
        public static PrincipalContext GetDomainPrincipalContext()
        {
            var domain = Domain.GetCurrentDomain();
            var splitDomainContext = string.Empty;
            foreach (var domainAlias in domain.Name.Split('.'))
            {
                splitDomainContext = splitDomainContext + "DC=" + domainAlias + ",";
            }

            return new PrincipalContext(ContextType.Domain, domain.Name, splitDomainContext.Substring(0, splitDomainContext.Length - 1));
        }

        /// <summary>
        ///     Gets the current active directory domain context.
        /// </summary>
        /// <param name="domainName">The domain name.</param>
        /// <returns>The principal context for the active directory domain context.</returns>
        public static PrincipalContext GetDomainPrincipalContext(string domainName)
        {
            var splitDomainContext = string.Empty;
            foreach (var domainAlias in domainName.Split('.'))
            {
                splitDomainContext = splitDomainContext + "DC=" + domainAlias + ",";
            }

            return new PrincipalContext(ContextType.Domain, domainName, splitDomainContext.Substring(0, splitDomainContext.Length - 1));
        }

        /// <summary>
        ///     Given the user's context, will return the active directory groups associated with that user.
        /// </summary>
        /// <param name="username">The user name.</param>
        /// <param name="domain">The domain.</param>
        /// <param name="machineName">The machine name.</param>
        /// <returns>The Active Directory groups that the user belongs to.</returns>
        /// <remarks>userName, domain, and machineName need to be NULL or all specified.</remarks>
        internal static IEnumerable<ActiveDirectoryGroup> GetUserActiveDirectoryGroups(string username = null, string domain = null, string machineName = null)
        {
            // *IMPORTANT NOTE*
            // In this method, the result will filter duplicates group Sids.  We need to do this because there
            // might be an overlap possibility between authorization groups and regular principal groups for some
            // instances.

            var sw = new Stopwatch();
            sw.Start();

            // at this point the userName, domain, and machineName need to be NULL or all specified.
            if ((username == null) != (domain == null) ||
                (username == null) != (machineName == null))
            {
                throw new InvalidOperationException("The userName, domain, and machineName should either all be null or all be specified.");
            }

            if (username == null)
            {
                using (var currentIdentity = WindowsIdentity.GetCurrent())
                {
                    domain = currentIdentity.GetDomain();
                    username = currentIdentity.GetUsername();
                    machineName = Environment.MachineName;
                }
            }

            var result = new List<ActiveDirectoryGroup>();
            var uniqueSids = new Hashtable();
            using (var currentContext = GetUserPrincipalContext(machineName, domain))
            {
                using (var currentUser = currentContext == null ? null : UserPrincipal.FindByIdentity(currentContext, username))
                {
                    if (currentUser != null)
                    {
                        try
                        {
                            using (var groups = currentUser.GetGroups(currentContext))
                            {
                                foreach (var g in groups)
                                {
                                    var sid = g.Sid.ToString();
                                    result.Add(new ActiveDirectoryGroup(g.SamAccountName, g.GetDomain(), sid));
                                    uniqueSids.Add(sid, sid);
                                }
                            }

                            // Only Nested security groups that the user belongs to.  The method below will keep track too
                            // of it's child auth group sids so dupes and nested memberships will not appear.
                            RetrieveNestedSecurityGroups(currentUser, result, uniqueSids);
                        }
                        catch (PrincipalOperationException)
                        {
                            // On windows 7 GetUserActiveDirectoryGroups will sometimes generated a PrincipalOperationException.
                        }
                    }
                }
            }

            sw.Stop();
            TelrirexLogger.Instance.Log(() => $"Timing event: {sw.ElapsedMilliseconds} ms.");
            return result;
        }

        /// <summary>
        ///     Tries to get the activation code stored in the registry of the current machine.
        /// </summary>
        /// <param name="activationCode">The activation code found in registry.</param>
        /// <returns><c>true </c>if the activation code registry entry was found; otherwise, <c>false</c>.</returns>
        public static bool TryGetRegistryActivationCode(out Guid activationCode)
        {
            activationCode = Guid.Empty;
            RegistryKey registryRootKey = null;
            try
            {
                // We explicitly want to open 32 bit since we may be multi-framework targeting.  A 64 bit process doesn't see nor should
                // care about anything stored in 32 bit reg.
                registryRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                registryRootKey = registryRootKey.OpenSubKey(BelroTiaMachineSubKey);
                if (registryRootKey != null)
                {
                    return Guid.TryParse(Convert.ToString(registryRootKey.GetValue(ActivationCode)), out activationCode);
                }
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }
            finally
            {
                registryRootKey?.Close();
            }

            return false;
        }

        /// <summary>
        ///     Removes the activation code stored in the registry of the current machine.
        /// </summary>
        public static void RemoveActivationCodeFromRegistry()
        {
            RegistryKey registryRootKey = null;
            try
            {
                // We explicitly want to open 32 bit since we may be multi-framework targeting.  A 64 bit process doesn't see nor should
                // care about anything stored in 32 bit reg.
                registryRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                registryRootKey = registryRootKey.OpenSubKey(BelroTiaMachineSubKey, true);
                registryRootKey?.DeleteValue(ActivationCode);
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }
            finally
            {
                registryRootKey?.Close();
            }
        }

        public static bool TryGetRegistryTelrirexProfessionalSetting(out bool isTelrirexProfessional)
        {
            isTelrirexProfessional = false;

            try
            {
                using (var registryRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var reg = registryRootKey?.OpenSubKey(BelroTiaMachineSubKey, false))
                {
                    if (reg != null)
                    {
                        var registryValue = reg.GetValue(IsTelrirexProfessional);
                        isTelrirexProfessional = Convert.ToBoolean(registryValue);

                        return registryValue != null;
                    }
                }
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }

            return false;
        }

        /// <summary>
        ///     Gets the service host of the central management instance.
        /// </summary>
        /// <param name="serviceTierHost">The service host.</param>
        /// <returns>The service host.</returns>
        public static bool TryGetServiceTierHost(out string serviceTierHost)
        {
            serviceTierHost = null;
            RegistryKey registryRootKey = null;

            try
            {
                registryRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                registryRootKey = registryRootKey.OpenSubKey(BelroTiaMachineSubKey, false);
                if (registryRootKey != null)
                {
                    serviceTierHost = Convert.ToString(registryRootKey.GetValue(ServiceHost));
                    return !string.IsNullOrEmpty(serviceTierHost);
                }
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }
            finally
            {
                registryRootKey?.Close();
            }

            return false;
        }

        /// <summary>
        ///     Gets the service port of the central management instance.
        /// </summary>
        /// <param name="serviceTierPort">The service port.</param>
        /// <returns>The service port.</returns>
        public static bool TryGetServiceTierPort(out int serviceTierPort)
        {
            serviceTierPort = 0;
            RegistryKey registryRootKey = null;
            try
            {
                registryRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                registryRootKey = registryRootKey.OpenSubKey(BelroTiaMachineSubKey, false);
                if (registryRootKey != null)
                {
                    var registryValue = Convert.ToString(registryRootKey.GetValue(ServicePort));
                    serviceTierPort = Convert.ToInt32(registryValue);
                    return !string.IsNullOrEmpty(registryValue);
                }
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }
            finally
            {
                registryRootKey?.Close();
            }

            return false;
        }

        /// <summary>
        ///     Gets the service path of the central management instance.
        /// </summary>
        /// <param name="serviceTierPath">The service path.</param>
        /// <returns>The service path.</returns>
        public static bool TryGetServiceTierPath(out string serviceTierPath)
        {
            serviceTierPath = "";
            RegistryKey registryRootKey = null;
            try
            {
                registryRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                registryRootKey = registryRootKey.OpenSubKey(PrinoRioMachineSubKey, false);
                if (registryRootKey != null)
                {
                    serviceTierPath = Convert.ToString(registryRootKey.GetValue(ServicePath));
                    return !string.IsNullOrEmpty(serviceTierPath);
                }
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }
            finally
            {
                registryRootKey?.Close();
            }

            return false;
        }

        /// <summary>
        ///     Gets the disable local value from the central management instance.
        /// </summary>
        /// <param name="disableLocal">The flag to disable local operations.</param>
        /// <returns>The disable local.</returns>
        public static bool TryGetDisableLocal(out bool disableLocal)
        {
            disableLocal = false;
            RegistryKey registryRootKey = null;
            try
            {
                registryRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                registryRootKey = registryRootKey.OpenSubKey(BelroTiaMachineSubKey, false);
                int intValue;
                if (registryRootKey != null)
                {
                    var registryValue = Convert.ToString(registryRootKey.GetValue(DisableLocal));
                    if (int.TryParse(registryValue, out intValue))
                    {
                        disableLocal = Convert.ToBoolean(intValue);
                    }

                    return !string.IsNullOrEmpty(registryValue);
                }
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }
            finally
            {
                registryRootKey?.Close();
            }

            return false;
        }

        /// <summary>
        ///     Gets the last install time.
        /// </summary>
        /// <param name="lastInstallDate">The last install date.</param>
        /// <returns>The bool for last install time.</returns>
        public static bool TryGetLastInstallTime(out DateTime lastInstallDate)
        {
            lastInstallDate = DateTime.MinValue;
            RegistryKey registryRootKey = null;

            try
            {
                registryRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                registryRootKey = registryRootKey.OpenSubKey(BelroTiaMachineSubKey, false);
                DateTime parsedDateTime;
                if (registryRootKey != null && DateTime.TryParse(Convert.ToString(registryRootKey.GetValue(LastInstallTime)), out parsedDateTime))
                {
                    lastInstallDate = parsedDateTime;
                    return true;
                }
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }
            finally
            {
                registryRootKey?.Close();
            }

            return false;
        }

        /// <summary>
        ///     Gets the Telrirex Hub URL.
        /// </summary>
        /// <returns>The service host.</returns>
        public static bool TryGetTelrirexHubUrl(out string telrirexHubUrl)
        {
            telrirexHubUrl = null;
            RegistryKey registryRootKey = null;

            try
            {
                registryRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                registryRootKey = registryRootKey.OpenSubKey(BelroTiaMachineSubKey, false);
                if (registryRootKey != null)
                {
                    telrirexHubUrl = Convert.ToString(registryRootKey.GetValue(TelrirexHubUrl));
                    return !string.IsNullOrEmpty(telrirexHubUrl);
                }
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }
            finally
            {
                registryRootKey?.Close();
            }

            return false;
        }

        /// <summary>
        ///     Gets the Authentication type.
        /// </summary>
        /// <returns>The service authentication type.</returns>
        public static bool TryGetAuthenticationType(out string authenticationType)
        {
            authenticationType = null;
            RegistryKey registryRootKey = null;

            try
            {
                registryRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                registryRootKey = registryRootKey.OpenSubKey(BelroTiaMachineSubKey, false);
                if (registryRootKey != null)
                {
                    authenticationType = Convert.ToString(registryRootKey.GetValue(AuthenticationType));
                    return !string.IsNullOrEmpty(authenticationType);
                }
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }
            finally
            {
                registryRootKey?.Close();
            }

            return false;
        }

        /// <summary>
        ///     Gets the platform of the TelrirexHub.
        /// </summary>
        /// <returns>Whether service is a platform.</returns>
        public static bool TryGetPlatform(out bool platform)
        {
            platform = false;
            RegistryKey registryRootKey = null;

            try
            {
                registryRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                registryRootKey = registryRootKey.OpenSubKey(BelroTiaMachineSubKey, false);
                if (registryRootKey != null)
                {
                    platform = Convert.ToBoolean(registryRootKey.GetValue(Platform));
                    return platform;
                }
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }
            finally
            {
                registryRootKey?.Close();
            }

            return false;
        }

        public static void OpenWebsite(string website)
        {
            try
            {
                Process.Start(new ProcessStartInfo(website));
            }
            catch (Win32Exception)
            {
            }
        }

        /// <summary>
        ///     Simulates the application culture.
        /// </summary>
        /// <param name="culture">The culture.</param>
        public static void SimulateOSCulture(CultureInfo culture)
        {
            myCurrentOSCulture = culture;
        }

        /// <summary>
        ///     Restores the culture.
        /// </summary>
        public static void RestoreOSCulture()
        {
            myCurrentOSCulture = new CultureInfo((int) WinApi.GetUserDefaultLCID(), true);
        }

        /// <summary>
        ///     Gets the registry value indicating if machine has a pending reboot.
        /// </summary>
        /// <returns>True if the registry value is present, otherwise false.</returns>
        public static bool MachineHasPendingReboot()
        {
            var bitness = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, bitness))
            using (var key = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired"))
            {
                return key != null;
            }
        }

        /// <summary>
        ///     Gets the executable for a file type
        /// </summary>
        /// <param name="fileExtension">The file extension.</param>
        /// <returns>The executable.</returns>
        public static string GetExecutableOfFileType(string fileExtension)
        {
            string executable = string.Empty;

            try
            {
                using (var key = Registry.ClassesRoot.OpenSubKey(fileExtension))
                {
                    if (key != null)
                    {
                        var value = Convert.ToString(key.GetValue(string.Empty));
                        if (!string.IsNullOrEmpty(value))
                        {
                            using (RegistryKey cmdKey = Registry.ClassesRoot.OpenSubKey(value + @"\shell\open\command"))
                            {
                                if (cmdKey != null)
                                {
                                    var runner = Convert.ToString(cmdKey.GetValue(string.Empty)).Split(" ", "\"", true, false);
                                    executable = runner.Length == 0
                                                     ? string.Empty
                                                     : runner[0];
                                    cmdKey.Close();
                                }
                            }
                        }

                        key.Close();
                    }
                }
            }
            catch
            {
            }

            return executable;
        }

        /// <summary>
        ///     Sets the internet access.
        /// </summary>
        public static void SimulateNoInternetAccess()
        {
            myHasInternetAccess = false;
        }

        /// <summary>
        ///     Restores the internet access check.
        /// </summary>
        public static void RestoreInternetAccess()
        {
            myHasInternetAccess = null;
        }

        /// <summary>
        ///     Gets the Dynamics365 application id.
        /// </summary>
        /// <returns>The application id.</returns>
        public static bool TryGetMicrosoft365ApplicationId(out string applicationId)
        {
            const string configURI = "https://go.vendorconfig.example/dynamics365config";

            return TryGetApplicationAndResourceId(configURI, out applicationId, out _);
        }

        /// <summary>
        ///     Gets the application Id and Resource from the configuration setting.
        /// </summary>
        /// <param name="downloadStringUrl">The download url.</param>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="resourceId">The resourceId value</param>
        /// <returns>True if values where read correctly; otherwise false.</returns>
        private static bool TryGetApplicationAndResourceId(string downloadStringUrl, out string applicationId, out string resourceId, bool getResourceId = false)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            applicationId = null;
            resourceId = null;

            try
            {
                using (var wc = new WebClient())
                {
                    var jsonResult = wc.DownloadString(downloadStringUrl);
                    var config = JObject.Parse(jsonResult);

                    var appId = config[ApplicationIdKey];
                    applicationId = appId != null ? appId.ToObject<string>().Decrypt(ConfigDecryptionKey) : string.Empty;

                    if (!getResourceId)
                    {
                        return true;
                    }

                    var resource = config[ResourceIdKey];
                    resourceId = resource != null ? resource.ToObject<string>().Decrypt(ConfigDecryptionKey) : string.Empty;

                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        ///     Connect to a subscription site to find out the trial end date for telrirexAI
        /// </summary>
        /// <returns>The date and time when the trial ends or DateTime.MaxValue if unable to retrieve the data</returns>
        public static DateTime GetAITrialEndDate()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            try
            {
                using (var wc = new WebClient())
                {
                    var jsonResult = wc.DownloadString("https://go.vendorconfig.example/telrirexAIEndOfTrialConfig");
                    var config = JObject.Parse(jsonResult);
                    var endDate1 = config[EndDateKey];
                    const string formatString = "yyyy-MM-dd HH:mm:ss";
                    DateTime result;
                    var endDate = endDate1 != null ? endDate1.ToObject<string>().Decrypt(ConfigDecryptionKey) : DateTime.MaxValue.ToShortDateString();
                    DateTime.TryParseExact(endDate, formatString, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out result);

                    return result;
                }
            }
            catch
            {
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        ///     Connect to a subscription site to find out the tables that are allowed for TelrirexAi Python report
        /// </summary>
        /// <returns>A list of allowed tables bu we do not know table names in advance</returns>
        public static List<string> GetAIReportAssistAllowedTables()
        {
            var allowedTables = new List<string>();

            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            try
            {
                using (var wc = new WebClient())
                {
                    var jsonResult = wc.DownloadString("https://go.vendorconfig.example/telrirexAIReportAssistTablesConfig");
                    var config = JObject.Parse(jsonResult);
                    allowedTables = config[ReportAssistAllowedTables]["Business Central"]?.ToObject<string[]>()?.ToList() ?? new List<string>();

                    return allowedTables;
                }
            }
            catch
            {
                return new List<string>();
            }
        }

        /// <summary>
        ///     Connect to a subscription site to find out the allowed connections for telrirexAI
        /// </summary>
        /// <returns>A list of allowed connections</returns>
        public static IEnumerable<string> GetAnglesSupportedConnections()
        {
            if (myCachedSupportedConnections != null)
            {
                return myCachedSupportedConnections;
            }

            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            try
            {
                using (var wc = new WebClient())
                {
                    var jsonResult = wc.DownloadString("https://go.vendorconfig.example/telrirexAnglesSupportedConnectionsConfig");
                    var config = JObject.Parse(jsonResult);
                    myCachedSupportedConnections = config[AnglesSupportedConnections] != null
                                                       ? config[AnglesSupportedConnections].ToObject<string>()
                                                                                           .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                                                                           .Select(str => str.Trim()
                                                                                                             .ToLowerInvariant())
                                                                                           .ToList()
                                                       : new List<string> { "businesscentraljet" };
                }
            }
            catch
            {
                myCachedSupportedConnections = new List<string> { "businesscentraljet" };
            }

            return myCachedSupportedConnections;
        }

        /// <summary>
        ///     Connect to a subscription site to get the EPPlus license key for Angles PMT button
        /// </summary>
        /// <returns>A license string to unlock the EPPlus C# package.</returns>
        public static string TryGetEPPlusLicenseKey()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            try
            {
                using (var wc = new WebClient())
                {
                    var jsonResult = wc.DownloadString("https://go.vendorconfig.example/telrirexEPPlusLicenseKeyConfig");
                    var config = JObject.Parse(jsonResult);

                    return config[EPPLusLicenseKey] != null ? config[EPPLusLicenseKey].ToObject<string>().Decrypt(ConfigDecryptionKey) : string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        ///     Retrieves a value determining whether or not this local machine is joined to a domain.
        /// </summary>
        /// <returns>True if the machine is joined to a domain, otherwise false.</returns>
        private static bool RetrieveIsInDomain()
        {
            var lpNameBuffer = IntPtr.Zero;
            try
            {
                WinApi.NetJoinStatus status;
                return WinApi.NetGetJoinInformation(null, out lpNameBuffer, out status) == 0 && status == WinApi.NetJoinStatus.NetSetupDomainName;
            }
            finally
            {
                if (lpNameBuffer != IntPtr.Zero)
                {
                    WinApi.NetApiBufferFree(lpNameBuffer);
                }
            }
        }

        /// <summary>
        ///     Given a user, will retrieve any group that the user belongs to indirectly.
        /// </summary>
        /// <param name="principal">
        ///     The user principal to retrieve nested groups.
        /// </param>
        /// <param name="result">
        ///     The final groups to return
        /// </param>
        /// <param name="uniqueSids">
        ///     Handles duplicate group sids.
        /// </param>
        private static void RetrieveNestedSecurityGroups(UserPrincipal principal, List<ActiveDirectoryGroup> result, Hashtable uniqueSids)
        {
            using (var groups = principal.GetAuthorizationGroups())
            {
                foreach (var principalGroup in groups)
                {
                    // Since this is an authorization group, it's possible that we read multiple times seeing that groups can be a part of each other.
                    try
                    {
                        using (principalGroup)
                        {
                            var sid = principalGroup.Sid.ToString();
                            if (uniqueSids.ContainsKey(sid))
                            {
                                continue;
                            }

                            result.Add(new ActiveDirectoryGroup(principalGroup.SamAccountName, principalGroup.GetDomain(), sid));
                            uniqueSids.Add(sid, sid);
                        }
                    }
                    catch (NoMatchingPrincipalException)
                    {
                        // This is a builtin group.  Skip over it.
                    }
                }
            }
        }

        /// <summary>
        ///     Gets a value indicating if the local machine has internet access.
        /// </summary>
        /// <returns>True if we can talk to an external internet site, false otherwise.</returns>
        private static bool GetHasInternetAccess()
        {
            try
            {
                using (var checkInternet = new Ping())
                {
                    return checkInternet.Send("google.com", 1000)
                                        .Status == IPStatus.Success;
                }
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
                return false;
            }
        }

        /// <summary>
        ///     Gets the automatic culture information based on the operating system.
        /// </summary>
        /// <returns>The automatic culture info.</returns>
        private static CultureInfo GetUserCultureInfo()
        {
            try
            {
                return new CultureInfo((int) WinApi.GetUserDefaultLCID(), true);
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
                return CultureInfo.CurrentCulture;
            }
        }
    }
}
