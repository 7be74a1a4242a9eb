/*
 * Updates the PrinoRio service settings file from whichever cmdlet parameters were supplied, then
 * optionally moves the HTTPS port. Plain settings are written and saved first. The port step then
 * reads the stored port, decides where URL reservations and the certificate binding start from,
 * moves them through JetNetsh and saves again. A pivot-table or port change marks a restart as
 * needed, which leads to a prompt when a console is available. Any exception is caught and
 * reported as a non-terminating error, and the console colour set at the start is restored
 * afterwards.
 */
namespace Telrirex.Services.Management
{
    using System;
    using System.Management.Automation;
    using Telrirex.Services.Shared;
    using Resources;

    [Cmdlet(VerbsCommon.Set, "PrinoRioSettings")]
    public class SetPrinoRioSettingsCommand : JetPsCmdletBase
    {
        /// <summary>
        /// Each optional parameter left at null is not written, so only supplied values overwrite
        /// the file; an empty string still counts as supplied.
        /// </summary>
        [Parameter(Mandatory = false, ParameterSetName = "DefaultSet")]
        public string JetHubUrl { get; set; }

        /// <summary>
        /// Values below 1024 are rejected by PowerShell before Execute runs, so the port logic
        /// below never sees them.
        /// </summary>
        [Parameter(Mandatory = false, ParameterSetName = "DefaultSet")]
        [ValidateRange(1024, ServiceConstants.MaximumPort)]
        public int? HttpsPort { get; set; }

        [Parameter(Mandatory = false, ParameterSetName = "DefaultSet")]
        public string ServiceTierHost { get; set; }

        [Parameter(Mandatory = false, ParameterSetName = "DefaultSet")]
        public string DatabaseServer { get; set; }

        [Parameter(Mandatory = false, ParameterSetName = "DefaultSet")]
        public string DatabaseName { get; set; }

        /// <summary>
        /// Stored as text through ToString, which on the nullable yields the enum member's name.
        /// </summary>
        [Parameter(Mandatory = false, ParameterSetName = "DefaultSet")]
        public JetDatabaseSecurity? DatabaseSecurity { get; set; }

        [Parameter(Mandatory = false, ParameterSetName = "DefaultSet")]
        public string DatabaseUsername { get; set; }

        [Parameter(Mandatory = false, ParameterSetName = "DefaultSet")]
        public string DatabaseUserPassword { get; set; }

        /// <summary>
        /// Besides the port, this is the only setting that marks a service restart as needed.
        /// </summary>
        [Parameter(Mandatory = false, ParameterSetName = "DefaultSet")]
        public bool? RefreshPivotTables { get; set; }

        [Parameter(Mandatory = false, ParameterSetName = "DefaultSet")]
        public bool? AllowSelfSignedJetHubSSLCertificates { get; set; }

        /// <summary>
        /// Lets the port be stored when it is already taken or when the certificate rebind fails.
        /// </summary>
        [Parameter(Mandatory = false, ParameterSetName = "DefaultSet")]
        public SwitchParameter ForceSave { get; set; }

        /// <summary>
        /// Suppresses the restart prompt.
        /// </summary>
        [Parameter(Mandatory = false, ParameterSetName = "DefaultSet")]
        public SwitchParameter NonInteractive { get; set; }

        /// <summary>
        /// Writes only the settings that were passed, then handles a port change separately,
        /// because that also moves URL reservations and the certificate binding.
        /// </summary>
        protected override void Execute()
        {
            // The colour is restored only at the end of the method, outside the try, so errors
            // caught below still leave the original colour in place.
            var originalConsoleFgndColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Yellow;

            try {
                var settings = new ServiceSettingsFile(this.GetServiceSettingsPath());
                var restartRequired = false;
                var saveRequired = false;

                if (this.JetHubUrl != null) {
                    settings[JetServiceSettings.JetHubUrl.ToString()] = this.JetHubUrl;
                    saveRequired = true;
                }

                if (this.ServiceTierHost != null) {
                    settings[JetServiceSettings.ServiceTierHost.ToString()] = this.ServiceTierHost;
                    saveRequired = true;
                }

                if (this.DatabaseServer != null) {
                    settings[JetServiceSettings.DatabaseServer.ToString()] = this.DatabaseServer;
                    saveRequired = true;
                }

                if (this.DatabaseName != null) {
                    settings[JetServiceSettings.DatabaseName.ToString()] = this.DatabaseName;
                    saveRequired = true;
                }

                if (this.DatabaseSecurity != null) {
                    settings[JetServiceSettings.DatabaseSecurity.ToString()] = this.DatabaseSecurity.ToString();
                    saveRequired = true;
                }

                if (this.DatabaseUsername != null) {
                    settings[JetServiceSettings.DatabaseUsername.ToString()] = this.DatabaseUsername;
                    saveRequired = true;
                }

                if (this.DatabaseUserPassword != null) {
                    settings[JetServiceSettings.DatabaseUserPassword.ToString()] = this.DatabaseUserPassword;
                    saveRequired = true;
                }

                if (this.RefreshPivotTables != null) {
                    // Written as lowercase "true"/"false" rather than bool.ToString's
                    // "True"/"False".
                    settings[JetServiceSettings.RefreshPivotTables.ToString()] = this.RefreshPivotTables.Value ? "true" : "false";
                    restartRequired = true;
                    saveRequired = true;
                }

                if (this.AllowSelfSignedJetHubSSLCertificates != null) {
                    if (this.AllowSelfSignedJetHubSSLCertificates.Value) {
                        settings[JetServiceSettings.AllowSelfSignedJetHubSSLCertificates.ToString()] = "true";
                    } else {
                        settings[JetServiceSettings.AllowSelfSignedJetHubSSLCertificates.ToString()] = "false";
                    }

                    saveRequired = true;
                }

                // This save happens before any port handling, so these settings stay written even
                // if the port step later throws.
                if (saveRequired) {
                    settings.Save();
                }

                var netsh = new JetNetsh(this.Logger);
                // A missing or unparsable stored port leaves oldPort at 0.
                int.TryParse(settings[JetServiceSettings.HttpsPort.ToString()], out int oldPort);
                // Stays 0 when no certificate is bound at the old port and no HttpsPort was given.
                int newPort = 0;

                // The move starts from the old port when a certificate is bound there; otherwise
                // it starts from the requested port, so the rebind below finds no binding.
                if (!string.IsNullOrEmpty(netsh.GetSslCertThumbprint(oldPort))) {
                    newPort = oldPort;
                } else if (this.HttpsPort != null) {
                    newPort = this.HttpsPort.Value;
                }

                if (this.HttpsPort != null) {

                    // ForceSave stores the port even when it is already in use.
                    if (this.IsPortAvailable(this.HttpsPort.Value) || this.ForceSave.ToBool()) {
                        settings[JetServiceSettings.HttpsPort.ToString()] = this.HttpsPort.ToString();
                        restartRequired = true;

                        // Example: stored port 7048 with a certificate, requested 8443, gives
                        // newPort 7048, so reservations move from 7048 to 8443. Without a
                        // certificate on 7048, both arguments are 8443.
                        netsh.UpdateUrlAcls(newPort, this.HttpsPort.Value);

                        try {
                            // When no certificate can be rebound, ForceSave keeps going and saves
                            // the port without a binding.
                            netsh.BindSslCertToNewPort(newPort, this.HttpsPort.Value);
                        } catch (Exception ex) {
                            if (!this.ForceSave.ToBool()) {
                                // throw ex resets the stack trace; the outer catch only reports
                                // the message.
                                throw ex;
                            }
                        }

                        // Second save, covering the new port. It runs after the netsh changes, so
                        // a failure there leaves the old port in the file unless ForceSave
                        // applies.
                        settings.Save();
                    } else {
                        // Reported through the outer catch; settings saved earlier remain written.
                        throw new Exception(string.Format(CmdletResources.PortAlreadyTakenMessage, this.HttpsPort));
                    }
                }

                // SwitchParameter converts implicitly to bool, so a missing switch counts as
                // false.
                if (restartRequired && !this.NonInteractive) {
                    try {
                        // Reading the raw UI throws HostException on hosts without an interactive
                        // console; that case falls back to a printed message asking for a manual
                        // restart.
                        _ = this.CommandRuntime.Host.UI.RawUI.MaxPhysicalWindowSize;

                        // Uses an empty caption; the service is restarted only if the user
                        // confirms.
                        if (this.ShouldContinue(CmdletResources.RequiresManualServiceRestartMessage + " " + CmdletResources.RestartPrinoRioMessage, "")) {
                            // Waits up to 60 seconds (60 * 1000 ms) for the restart.
                            RestartService("PrinoRio", 60 * 1000);
                        }
                    } catch (System.Management.Automation.Host.HostException) {
                        // Written to the pipeline as output rather than as a warning or error.
                        this.WriteObject(CmdletResources.RequiresManualServiceRestartMessage);
                    }
                }
            } catch (Exception e) {
                // Wraps any failure as an InvalidOperation error with no target object and the
                // exception message as details. It is written as non-terminating, so the colour
                // restore below still runs.
                var sideMessage = new ErrorRecord(e, null, ErrorCategory.InvalidOperation, null) { ErrorDetails = new ErrorDetails(e.Message) };
                this.WriteError(sideMessage);
            }

            Console.ForegroundColor = originalConsoleFgndColor;
        }
    }
}
