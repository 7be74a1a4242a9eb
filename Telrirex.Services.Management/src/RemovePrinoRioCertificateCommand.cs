/*
 * Deletes the given certificates only after checking every thumbprint against the list that
 * CertificateHelper reports. A single unknown thumbprint stops the command before anything is
 * deleted. Failures become PowerShell error records, and the console colour is restored
 * afterwards.
 */
namespace Telrirex.Services.Management
{
    using System;
    using System.Linq;
    using System.Management.Automation;
    using Resources;

    [Cmdlet(VerbsCommon.Remove, "PrinoRioCertificate")]
    public class RemovePrinoRioCertificateCommand : JetPsCmdletBase
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public string[] Thumbprints { get; set; }

        protected override void Execute()
        {
            var originalConsoleFgndColor = Console.ForegroundColor;
            try {
                Console.ForegroundColor = ConsoleColor.Yellow;

                var certs = CertificateHelper.ShowPrinoRioCertificates();

                foreach (var thumbprint in Thumbprints) {
                    // The first unknown thumbprint writes an error and returns. The finally block
                    // still restores the colour, but EndProcessing below is skipped.
                    if (!certs.Contains(thumbprint)) {
                        var sideMessage = new ErrorRecord(new Exception(), "InvalidCertificateThumbprint", ErrorCategory.InvalidData, null) {
                            ErrorDetails = new ErrorDetails(string.Format(CmdletResources.InvalidThumbprintMessage, thumbprint))
                        };

                        WriteError(sideMessage);
                        return;
                    }
                }

                CertificateHelper.DeletePrinoRioCertificates(Thumbprints);
            } catch (Exception e) {
                // Any exception from listing or deleting is turned into an error record instead of
                // ending the cmdlet.
                var sideMessage = new ErrorRecord(e, null, ErrorCategory.InvalidOperation, null) { ErrorDetails = new ErrorDetails(e.Message) };
                WriteError(sideMessage);
            } finally {
                Console.ForegroundColor = originalConsoleFgndColor;
            }

            EndProcessing();
        }
    }
}
