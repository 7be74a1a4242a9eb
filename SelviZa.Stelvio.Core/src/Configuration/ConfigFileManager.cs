/*
 * Thin facade that resolves the application folder once at construction and hands every load and
 * save call to a ConfigFileManagerCore rooted there. Only applicationPath is checked here, and a
 * null file system or serializer is rejected by the core constructor instead.
 */
using SelviZa.Stelvio.Core.IO;
using System;
using System.IO.Abstractions;

namespace SelviZa.Stelvio.Core.Configuration
{
    public class ConfigFileManager : IConfigFileManager
    {
        private readonly ConfigFileManagerCore _core;

        public ConfigFileManager(IFileSystem fileSystem, IApplicationPath applicationPath, ISerializer serializer)
        {
            if (applicationPath == null)
                throw new ArgumentNullException(nameof(applicationPath));

			_core = new ConfigFileManagerCore(fileSystem, serializer, applicationPath.GetFolder());
        }

        public Config LoadConfig(string configFile)
        {
            return _core.LoadConfig(configFile);
        }

        public Config LoadConfig()
        {
            return _core.LoadConfig();
        }

        public void SaveConfig(Config config)
        {
            _core.SaveConfig(config);
        }
    }
}
