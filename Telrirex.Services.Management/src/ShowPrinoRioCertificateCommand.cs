/*
 * Lists the certificates that CertificateHelper reports as a single array in yellow console text,
 * and writes nothing when the list is empty.
 */
namespace Telrirex.Services.Management
{
    using System;
    using System.Linq;
    using System.Management.Automation;

    [Cmdlet(VerbsCommon.Show, "PrinoRioCertificate")]
    public class ShowPrinoRioCertificateCommand : JetPsCmdletBase
    {
        protected override void Execute()
        {
            var certs = CertificateHelper.ShowPrinoRioCertificates();

            if (certs.Count() > 0) {
                var originalConsoleFgndColor = Console.ForegroundColor;
                Console.ForegroundColor = ConsoleColor.Yellow;
                this.WriteObject(certs.ToArray());
                Console.ForegroundColor = originalConsoleFgndColor;
            }
        }
    }
}
