/*
 * Updates one setting in appsettings.xml under the content root by loading the whole document,
 * changing its AppSettings element and saving it back.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.AspNetCore.Hosting;

namespace Telrirex.IdentityServer.Configuration
{
    /// <summary>
    /// Writes values back into appsettings.xml in the content root.
    /// </summary>
    public class AppSettingsWriter
    {
        private readonly string myFilePath;

        public AppSettingsWriter(IHostingEnvironment environment)
        {
            if (environment == null) throw new ArgumentNullException(nameof(environment));
            // Only the path is fixed here; the file is first read when a value is saved.
            myFilePath = Path.Combine(environment.ContentRootPath, "appsettings.xml");
        }

        public void SaveMicrosoftGraphClientSecret(string microsoftGraphClientSecret)
        {
            XDocument document = XDocument.Load(myFilePath);
            // A missing AppSettings element is created and attached to the root below.
            XElement appSettings = document.Root.Element("AppSettings") ?? new XElement("AppSettings");
            if (appSettings.Parent == null)
            {
                document.Root.Add(appSettings);
            }

            // Replaces or creates the child element; a null value removes it.
            appSettings.SetElementValue("MicrosoftGraphClientSecret", microsoftGraphClientSecret);
            // Rewrites the whole file.
            document.Save(myFilePath);
        }
    }
}
