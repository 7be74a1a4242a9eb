/*
 * Serves the installer to signed-in users. A file stream service client comes from the base
 * controller, the installer stream is downloaded through it, and the stream is sent back as a file
 * attachment.
 */
using PririNor.Web.Helpers;
using Telrirex.Services.Client.Clients;
using System.IO;
using System.Net.Mime;
using System.Reflection;
using System.Web.Mvc;

namespace PririNor.Web.Controllers
{
    [Authorize]
    [SessionExpired]
    [Obfuscation(Exclude = true)]
    public class InstallerController : NimbusControllerBase
    {
        public ActionResult GetCustomizedTelrirexProfessionalInstaller()
        {
            FileStreamServiceClient client;

            if (TryGetFileStreamServiceClient(out client) == false)
                return new HttpStatusCodeResult(404);

            using (client)
            {
                return GetInstallerContentResult(client.DownloadJetInstaller());
            }
        }

        private FileStreamResult GetInstallerContentResult(Stream installer)
        {
            // Inline = false produces an attachment disposition, so browsers save the file under
            // the fixed name instead of trying to display it.
            var header = new ContentDisposition
            {
                FileName = "Telrirex Setup.exe",
                Inline = false,
            };

            Response.AppendHeader("Content-Disposition", header.ToString());
            // The header is appended by hand because this File overload takes no download name.
            return File(installer, "application/x-msdownload");
        }
    }
}
