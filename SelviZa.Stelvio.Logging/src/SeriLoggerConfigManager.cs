using System;
using System.IO.Abstractions;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using SelviZa.Stelvio.Core.IO;

namespace SelviZa.Stelvio.Logging
{
    /// <summary>
    /// Reads a logger configuration from configs/&lt;file&gt; under the application path, or from the
    /// default embedded in this assembly when that file is absent.
    /// </summary>
    public class SeriLoggerConfigManager
    {
        /// <summary>Stands for the assembly-qualified name of the formatter type.</summary>
        public const string FORMATTER_TOKEN = "{formatter}";

        /// <summary>Stands for the logs folder under the application path.</summary>
        public const string LOGS_FOLDER_TOKEN = "{logs}";

        private readonly IApplicationPath _applicationPath;
        private readonly string _configFile;
        private readonly IFileSystem _fileSystem;
        private readonly Type _formatterType;

        public SeriLoggerConfigManager(IFileSystem fileSystem, IApplicationPath applicationPath, string configFile, Type formatterType)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _applicationPath = applicationPath ?? throw new ArgumentNullException(nameof(applicationPath));
            _configFile = string.IsNullOrWhiteSpace(configFile) ? throw new ArgumentException("Value cannot be null or whitespace.", nameof(configFile)) : configFile;
            _formatterType = formatterType ?? throw new ArgumentNullException(nameof(formatterType));
        }

        public IConfiguration GetLoggerConfigFromFile()
        {
            var path = _applicationPath.GetFile(LoggingConfigs.CONFIG_DIRECTORY_PATH, _configFile);
            var json = _fileSystem.File.Exists(path)
                ? _fileSystem.File.ReadAllText(path)
                : LoggingConfigs.GetConfigFileNameJson(_configFile);

            // The tokens sit inside JSON strings, so the values are put in JSON-escaped.
            json = json.Replace(FORMATTER_TOKEN, Escape(_formatterType.AssemblyQualifiedName))
                       .Replace(LOGS_FOLDER_TOKEN, Escape(_applicationPath.GetFolder(Constants.LogsDirectoryName)));

            return new ConfigurationBuilder()
                   .AddJsonFile(new InMemoryFileProvider(json), _configFile, false, false)
                   .Build();
        }

        private static string Escape(string value)
        {
            var quoted = JsonConvert.ToString(value);
            return quoted.Substring(1, quoted.Length - 2);
        }
    }
}

namespace SelviZa.Stelvio.Logging.Delegates
{
    /// <summary>
    /// Creates the config manager for one configuration file name.
    /// </summary>
    public delegate SeriLoggerConfigManager SeriLoggerConfigManagerFactory(string configFile);
}
