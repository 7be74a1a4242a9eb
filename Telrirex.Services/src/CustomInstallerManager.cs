/*
 * Keeps the database's first stored custom installer in step with the requested version, server,
 * port and hub URL. GetCustomInstallerAsync does its work on a worker thread. If the first stored
 * row matches in every field, it stops. Otherwise it deletes that row, downloads a new installer
 * through GetCustomInstallerBytes and saves it using a second context. A failed download is logged
 * and returns null, so no row is added and no exception reaches the caller.
 */
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using BelviDor.Database.Entities;
using Telrirex.Services.Shared;

namespace Telrirex.Services
{
  internal static class CustomInstallerManager
  {
    private const string ClassName = "CustomInstallerManager";

    private const string BaseCustomInstallerUri = "https://downloads.example/GetCustomInstaller";
    private const string TelrirexSetupFileName = "Telrirex Reports Setup.exe";

    #region Class

    private class TimedWebClient : WebClient
    {
      protected override WebRequest GetWebRequest(Uri address)
      {
        var webRequest = base.GetWebRequest(address);

        // 30 * 60 * 1000 = 1,800,000 ms, so each request this client makes may run for up to
        // thirty minutes.
        webRequest.Timeout = 30 * 60 * 1000;

        return webRequest;
      }
    }

    #endregion

    public static async Task GetCustomInstallerAsync(Version version, string server, int port, string telrirexHubUrl)
    {
      ServiceLogger.LogEnterMethod(ClassName, nameof(GetCustomInstallerAsync));

      if (version == null)
        throw new ArgumentNullException(nameof(version));

      if (string.IsNullOrEmpty(server))
        throw new ArgumentException(nameof(server));

      // Both bounds are inclusive, so a port equal to either one is accepted.
      if (port < ServiceConstants.MinimumPort || port > ServiceConstants.MaximumPort)
        throw new ArgumentOutOfRangeException(nameof(port));

      await Task.Run(() =>
      {
        using (var entityContext = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
        {
          if (entityContext.CustomInstallers.Any())
          {
            ServiceLogger.AddLogEntry(ClassName, nameof(GetCustomInstallerAsync), "Installer exists in database.");
            var existingInstaller = entityContext.CustomInstallers.First();

            // The stored version text is parsed before the comparison, so "1.2.3" equals new
            // Version(1, 2, 3). The hub URL is compared as an exact string, so a null value and an
            // empty value do not match.
            if (Version.Parse(existingInstaller.Version) == version && existingInstaller.ServiceTierServer == server && existingInstaller.ServiceTierPort == port && existingInstaller.JetHubUrl == telrirexHubUrl)
              return;

            ServiceLogger.AddLogEntry(ClassName, nameof(GetCustomInstallerAsync), "Existing installer does not match.  Deleting.");
            // The row is removed before the download starts, so if the download fails, the
            // database is left with no installer.
            entityContext.CustomInstallers.Remove(existingInstaller);
            entityContext.SaveChanges();
          }
        }

        var customInstallerBytes = GetCustomInstallerBytes(version, server, port, telrirexHubUrl);

        if (customInstallerBytes != null)
        {
          ServiceLogger.AddLogEntry(ClassName, nameof(GetCustomInstallerAsync), $"New installer version '{version}' with server '{server}' and port '{port}' added.");

          var telrirexCustomInstaller = new CustomInstaller
          {
            Name = TelrirexSetupFileName,
            Version = version.ToString(),
            ServiceTierServer = server,
            ServiceTierPort = port,
            Installer = customInstallerBytes,
            JetHubUrl = telrirexHubUrl
          };

          // A fresh context is needed because the first one was disposed when its using block
          // closed.
          using (var entityContext = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
          {
            entityContext.CustomInstallers.Add(telrirexCustomInstaller);
            entityContext.SaveChanges();
          }
        }
      });
    }

    private static byte[] GetCustomInstallerBytes(Version version, string server, int port,string telrirexHubUrl)
    {
      var appendUrl = new StringBuilder(BaseCustomInstallerUri);

      appendUrl.Append("?Version=");
      appendUrl.Append(version);
      appendUrl.Append("&ServiceTierServer=");
      appendUrl.Append(server);
      appendUrl.Append("&ServiceTierPort=");
      appendUrl.Append(port);
      // The hub parameter is left out when it is null or empty. Only this value is escaped; the
      // server value is appended as given.
      if (!string.IsNullOrEmpty(telrirexHubUrl))
      {
        appendUrl.Append("&TelrirexHubUrl=");
        appendUrl.Append(Uri.EscapeUriString(telrirexHubUrl));
      }

      // This stays null if building the URI or the download throws, because the catch only logs
      // the exception.
      byte[] returnBytes = null;

      try
      {
        var timedWebClient = new TimedWebClient();
        var url = new Uri(appendUrl.ToString());
        using (var memoryStream = new MemoryStream(timedWebClient.DownloadData(url)))
        {
          returnBytes = memoryStream.ToArray();
        }
      }
      catch (Exception ex)
      {
        ServiceLogger.LogException(ex, ClassName, nameof(GetCustomInstallerBytes));
      }

      return returnBytes;
    }
  }
}
