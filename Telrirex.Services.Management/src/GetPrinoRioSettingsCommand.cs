/*
 * PowerShell cmdlet that prints PrinoRio service settings read from ServiceSettings.config. With
 * no names it prints the whole settings file plus the certificate thumbprint bound by netsh to the
 * configured HTTPS port. With names it prints each as Name=Value, masks the database password and
 * writes a non-terminating error for names missing from the file. Any exception is also reported
 * as a non-terminating error. Console text turns yellow for the run and is set back at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Text;
using Telrirex.Services.Management.Resources;
using Telrirex.Services.Shared;
using GartaDex;
using ConsoleColor = System.ConsoleColor;

namespace Telrirex.Services.Management
{
    [Cmdlet(VerbsCommon.Get, "PrinoRioSettings")]
    public class GetPrinoRioSettingsCommand : JetPsCmdletBase
    {
        /// <summary>
        ///     Gets/sets the names of the settings to display.
        /// </summary>
        [Parameter(Mandatory = false)]
        public JetServiceSettings[] SettingNames { get; set; }

        protected override void Execute()
        {
            // The previous color is saved here and set back after the try/catch.
            var currentSetting = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Yellow;
            try
            {
                // The path is empty when no settings file was found; anything the constructor
                // throws then lands in the catch below.
                var ssf = new ServiceSettingsFile(GetServiceSettingsPath());

                // Logger is null unless -Verbose was passed, as set up by the base class.
                var jetNetsh = new JetNetsh(Logger);

                // If they didn't ask for a specific settings, then write all of them out
                if (SettingNames == null || SettingNames.Count() == 0)
                {
                    WriteObject( GetPrettyPrintString(ssf, jetNetsh));
                }
                else
                {
                    // Write out each setting they asked for
                    foreach (var setting in SettingNames)
                    {

                        // The thumbprint is not read from the file. It comes from the netsh
                        // binding on the port stored under HttpsPort.
                        if (JetServiceSettings.Thumbprint == setting)
                        {
                            WriteObject(string.Format("{0}={1}", JetServiceSettings.Thumbprint,
                                GetThumbprint(ssf[JetServiceSettings.HttpsPort.ToString()], jetNetsh)));
                            continue;
                        }

                        // A null value means the file has no entry for this name, which leads to
                        // the error branch.
                        var value = ssf[setting.ToString()];
                        if (value != null)
                        {
                            if (setting == JetServiceSettings.DatabaseUserPassword)
                                value = new string('*', 8); // we really don't need to show the user this
                            WriteObject(string.Format("{0}={1}", setting, value));
                        }
                        else
                        {
                            var errorRecord = new ErrorRecord(new Exception(), null, ErrorCategory.InvalidOperation, null)
                            {
                                ErrorDetails = new ErrorDetails(string.Format(CmdletResources.InvalidJetSettingName, setting))
                            };
                            WriteError(errorRecord);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var errorRecord = new ErrorRecord(ex, null, ErrorCategory.InvalidOperation, null)
                {
                    ErrorDetails = new ErrorDetails(ex.Message)
                };
                WriteError(errorRecord);
            }
            Console.ForegroundColor = currentSetting;
        }

        /// <summary>
        ///     Gathers all settings and returns a string with a nice label/value to display instead of WriteObject printing
        ///     out all properties.
        /// </summary>
        private string GetPrettyPrintString(ServiceSettingsFile ssf, JetNetsh jetNetsh)
        {
            var sb = new StringBuilder();
            // Appends the settings file's own string form, then the thumbprint line.
            sb.Append(ssf);
            sb.AppendLine($"{Environment.NewLine}{JetServiceSettings.Thumbprint}=" +
                          $"{GetThumbprint(ssf[JetServiceSettings.HttpsPort.ToString()], jetNetsh)}");
            return sb.ToString();
        }

        private string GetThumbprint(string port, JetNetsh jetNetsh)
        {
            var thumbprint = "";
            // A null or non-numeric port fails TryParse, so the thumbprint is written as an empty
            // value.
            if (int.TryParse(port, out var sslPort))
            {
                thumbprint = jetNetsh.GetSslCertThumbprint(sslPort);
            }

            return thumbprint;
        }

        private string GetServiceSettingsPath()
        {
            // This private copy hides the base class method of the same name. Unlike the base, it
            // does not look in the assembly's parent folder.
            var location = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"ServiceSettings.config");

            if (File.Exists(location))
            {
                return location;
            }

            if (EnvironmentUtility.TryGetServiceTierPath(out var tierPath))
            {
                // Quotes are stripped so GetDirectoryName receives a plain path.
                location = Path.Combine(Path.GetDirectoryName(tierPath.Replace("\"","")), @"ServiceSettings.config");
                if (File.Exists(location))
                {
                    return location;
                }
            }

            return string.Empty;
        }
    }
}
