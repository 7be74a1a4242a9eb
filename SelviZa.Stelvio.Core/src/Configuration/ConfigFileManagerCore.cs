/*
 * Reads and writes the Config as serialized text through an abstract file system, with the default
 * file at the root folder's configs/config.json. Loading a missing file yields a fresh empty
 * Config instead of failing. Saving serializes into the working file name that
 * ReplaceFileWithBackup supplies inside its using block.
 */
using SelviZa.Stelvio.Core.IO;
using System;
using System.IO.Abstractions;

namespace SelviZa.Stelvio.Core.Configuration
{
    public class ConfigFileManagerCore : IConfigFileManager
    {
        private readonly IFileInfo _configFile;
        private readonly IFileSystem _fileSystem;
        private readonly ISerializer _serializer;

        public ConfigFileManagerCore(IFileSystem fileSystem, ISerializer serializer, string rootDir)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            // The path is fixed at construction, and GetConfigsFilename reads _fileSystem, so the
            // field assignments above must come first.
            _configFile = GetConfigsFilename(rootDir);
        }

        public Config LoadConfig(string configFile)
        {
            Config config;

            // A missing file is not an error, so before anything has been saved callers get an
            // empty Config.
            if (_fileSystem.File.Exists(configFile))
            {
                string configFromFile = _fileSystem.File.ReadAllText(configFile);
                config = _serializer.Deserialize<Config>(configFromFile);
            }
            else
            {
                config = new Config();
            }

            return config;
        }

        public Config LoadConfig()
        {
            return LoadConfig(_configFile.FullName);
        }

        public void SaveConfig(Config config)
        {
            using (var writer = new ReplaceFileWithBackup(_fileSystem, _configFile.FullName))
            {
                var workingFile = _fileSystem.FileInfo.FromFileName(writer.GetWorkingFileName());

                // The configs folder may not exist yet, so it is created before writing.
                if (!workingFile.Directory.Exists)
                {
                    workingFile.Directory.Create();
                }

                var configStr = _serializer.Serialize(config);
                _fileSystem.File.WriteAllText(workingFile.FullName, configStr);
            }
        }

        public bool IsConfigFileExists()
        {
            // Refresh discards cached file state so a file created or deleted since construction
            // is reported correctly.
            _configFile.Refresh();
            return _configFile.Exists;
        }

        private IFileInfo GetConfigsFilename(string baseDirectory)
        {
            var configsDir = _fileSystem.Path.Combine(baseDirectory, "configs");
            var configPath = _fileSystem.Path.Combine(configsDir, "config.json");
            return _fileSystem.FileInfo.FromFileName(configPath);
        }
    }
}
