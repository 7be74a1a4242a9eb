namespace SelviZa.Stelvio.Reporting.Common.Factories
{
    using SelviZa.Stelvio.Core.Configuration;
    using SelviZa.Stelvio.Core.IO;
    using SelviZa.Stelvio.Reporting.Abstractions.Factories;
    using System;
    using System.IO.Abstractions;
    using JetBrains.Annotations;

    /// <summary>
    ///     Creates an instance of <see cref="ISettingsBaseFactory" />.
    /// </summary>
    public class SettingsBaseFactory : ISettingsBaseFactory
    {
        /// <summary>
        ///     Create a new instance of <see cref="SettingsBaseFactory" />.
        /// </summary>
        /// <param name="applicationPath">
        ///     The application path.
        /// </param>
        /// <param name="fileSystem">
        ///     The file system to be used.
        /// </param>
        /// <param name="serializer">
        ///     The serializer to be used for loading the settings.
        /// </param>
        public SettingsBaseFactory([NotNull] IApplicationPath applicationPath, [NotNull] IFileSystem fileSystem, [NotNull] ISerializer serializer)
        {
            // Each dependency is checked here so a missing one fails at construction rather than
            // later inside CreateSettingsBase.
            _applicationPath = applicationPath ?? throw new ArgumentNullException(nameof(applicationPath));
            _fileSystem      = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _serializer      = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        /// <inheritdoc />
        public SettingsBase CreateSettingsBase()
        {
            // The settings are always read from configs/dataSourceSettings.json under the
            // application path; nothing here lets the caller pick another file.
            var pathToDataSourceSettings = _applicationPath.GetFile("configs", "dataSourceSettings.json");

            // A missing file is reported with its full path, so callers get an
            // InvalidOperationException instead of the file system's own not-found error.
            if (!_fileSystem.File.Exists(pathToDataSourceSettings))
            {
                throw new InvalidOperationException($"The data source settings file is not present at [{pathToDataSourceSettings}].");
            }

            var dataSourceSettings = _fileSystem.File.ReadAllText(pathToDataSourceSettings);
            // Whatever the serializer returns is passed straight back, including a null it might
            // give for empty content.
            return _serializer.Deserialize<SettingsBase>(dataSourceSettings);
        }

        private readonly IApplicationPath _applicationPath;
        private readonly IFileSystem      _fileSystem;
        private readonly ISerializer      _serializer;
    }
}
