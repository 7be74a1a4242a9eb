/*
 * Starts the web host, first deciding from an early, optional read of appsettings.xml whether to
 * install a rolling file logger as Serilog's static logger. The host then loads the same file
 * again as required and reloadable, takes its services and pipeline from Startup, runs on Kestrel
 * with IIS integration and sends its logging through Serilog.
 */
using System;
using System.IO;
using IdentityServer4.Validation;
using Telrirex.IdentityServer.Configuration;
using Telrirex.IdentityServer.DomainManagement;
using Telrirex.IdentityServer.FilterAttributes;
using Telrirex.IdentityServer.Options;
using Telrirex.IdentityServer.Services;
using Telrirex.IdentityServer.TokenManagement;
using Telrirex.Services.Client.ServiceClientProviders;
using GartaDex.DomainManagement;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Events;

namespace Telrirex.IdentityServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The host's configuration isn't built yet here, so the flag comes from a separate
            // read. In that read, a missing file or key leaves file logging off.
            if (IsFileLoggingEnabled())
            {
                ConfigureFileLogging();
            }

            BuildWebHost(args).Run();
        }

        public static IWebHost BuildWebHost(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration((webHostBuilderContext, configurationBuilder) =>
                {
                    // Required here, unlike in IsFileLoggingEnabled, so building the host fails if
                    // appsettings.xml is missing.
                    configurationBuilder.AddXmlFile("appsettings.xml", optional: false, reloadOnChange: true);
                })
                .UseStartup<Startup>()
                .UseKestrel()
                .UseIISIntegration()
                .UseSerilog()
                .Build();

        private static bool IsFileLoggingEnabled()
        {
            IConfigurationRoot initialConfiguration = new ConfigurationBuilder()
                .AddXmlFile("appsettings.xml", optional: true)
                .Build();

            // The parse result is ignored. An absent or non-boolean value such as "yes" leaves the
            // flag false, while "true" in any letter case turns it on.
            bool.TryParse(initialConfiguration["AppSettings:LoggingEnabled"], out bool loggingEnabled);

            return loggingEnabled;
        }

        private static void ConfigureFileLogging()
        {
            string constants = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            string errorDirectory = Path.Combine(constants, @"Jet.IdentityServer");
            string errorLogPath = Path.Combine(errorDirectory, "log.txt");

            // The Debug minimum filters first, so Verbose events never reach the sink. Files roll
            // daily or at 10,000,000 bytes, the 7 newest are kept, and shared lets several
            // processes write the same file.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(
                    path: errorLogPath,
                    restrictedToMinimumLevel: LogEventLevel.Verbose,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 10000000,
                    shared: true,
                    flushToDiskInterval: TimeSpan.FromSeconds(1),
                    rollingInterval: RollingInterval.Day,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 7)
                    .MinimumLevel.Debug()
                    .Enrich.FromLogContext()
                    .CreateLogger();
        }
    }
}
