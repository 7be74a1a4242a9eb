namespace SelviZa.Stelvio.Core.Configuration
{
    using System;
    using System.IO;

    /// <summary>
    /// Cloud Connector configuration related constants.
    /// </summary>
    public static class ConfigurationConstants
    {
        #region Constants and Fields

        /// <summary>
        /// The configs directory path for local filesystem or S3 bucket.
        /// </summary>
        public const string CONFIG_DIRECTORY_PATH = "configs";

        /// <summary>
        /// The configuration file name.
        /// </summary>
        public const string CONFIG_FILE_NAME = "config.json";

        /// <summary>
        /// The local file system type name
        /// </summary>
        public const string LOCAL_FILESYSTEM = "local";

        /// <summary>
        /// The logs directory path for local filesystem or S3 bucket.
        /// </summary>
        public const string LOGS_DIRECTORY_PATH = "logs";

        /// <summary>
        /// The target directory path for local filesystem or S3 bucket.
        /// </summary>
        public const string TARGETS_DIRECTORY_PATH = "targets";

        /// <summary>
        /// The task directory path for local filesystem or S3 bucket.
        /// </summary>
        public const string TASKS_DIRECTORY_PATH = "tasks";

        /// <summary>
        /// The temporary directory path for local filesystem or S3 bucket.
        /// </summary>
        public const string TMP_DIRECTORY_PATH = "tmp";

        /// <summary>
        /// Folder names under the per-user application data folder; every path below is built as
        /// ApplicationData\selviza\CloudConnector\...
        /// </summary>
        private const string APP_DIRNAME = "CloudConnector";
        private const string COMPANY_DIRNAME = "selviza";

        #endregion

        #region Methods

        /// <summary>
        /// Returns the well-known path for e.g. <c>PathType.ApplicationPath</c>, <c>PathType.ConfigPath</c>,
        /// <c>PathType.ConfigFile</c>, <c>PathType.LogsPath</c>, <c>PathType.TargetsPath</c>. <c>PathType.TasksPath</c>
        /// or <c>PathType.TempPath</c>, If passed an invalid <see cref="PathType" /> value, then an <see cref="ArgumentException" /> is thrown.
        /// </summary>
        /// <param name="pathType">Type of the path.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">enum value</exception>
        public static string GetPath(PathType pathType)
        {
            // Resolved on every call, so the result follows the current user's ApplicationData
            // folder; nothing is cached or created on disk here.
            var specialPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            switch (pathType)
            {
                case PathType.ApplicationPath:
                    // Root of all other paths; each case below repeats the same two segments, so
                    // renaming one constant moves every folder at once.
                    return Path.Combine(specialPath, COMPANY_DIRNAME, APP_DIRNAME);

                case PathType.ConfigPath:
                    return Path.Combine(specialPath, COMPANY_DIRNAME, APP_DIRNAME, CONFIG_DIRECTORY_PATH);

                case PathType.ConfigFile:
                    // The only case that returns a file rather than a directory: the config file
                    // sits inside the configs folder.
                    return Path.Combine(specialPath, COMPANY_DIRNAME, APP_DIRNAME, CONFIG_DIRECTORY_PATH, CONFIG_FILE_NAME);

                case PathType.LogsPath:
                    return Path.Combine(specialPath, COMPANY_DIRNAME, APP_DIRNAME, LOGS_DIRECTORY_PATH);

                case PathType.TargetsPath:
                    return Path.Combine(specialPath, COMPANY_DIRNAME, APP_DIRNAME, TARGETS_DIRECTORY_PATH);

                case PathType.TasksPath:
                    return Path.Combine(specialPath, COMPANY_DIRNAME, APP_DIRNAME, TASKS_DIRECTORY_PATH);

                case PathType.TempPath:
                    return Path.Combine(specialPath, COMPANY_DIRNAME, APP_DIRNAME, TMP_DIRECTORY_PATH);

                // Any value outside the seven members, such as an integer cast to PathType, ends
                // here and throws.
                default:
                    throw new ArgumentException("invalid enum value", nameof(pathType));
            }
        }

        #endregion

        /// <summary>
        /// This enum is used with the <see cref="GetPath" /> method e.g. <cref>GetPath(PathType.ApplicationPath)</cref>
        /// </summary>
        public enum PathType
        {
            /// <summary>
            /// Returns the complete path for the CloudConnector data directory.
            /// </summary>
            ApplicationPath = 0,

            /// <summary>
            /// Returns the complete path for the config directory where the CloudConnector manages its config file.
            /// </summary>
            ConfigPath,

            /// <summary>
            /// Returns the complete path and filename for the CloudConnector confiog file.
            /// </summary>
            ConfigFile,

            /// <summary>
            /// Returns the complete path for the CloudConnector logs directory.
            /// </summary>
            LogsPath,

            /// <summary>
            /// Returns the complete path for the CloudConnector Targets directory.
            /// </summary>
            TargetsPath,

            /// <summary>
            /// Returns the complete path for the CloudConnector replication Tasks directory.
            /// </summary>
            TasksPath,

            /// <summary>
            /// Returns the complete path for the CloudConnector Temp directory.
            /// </summary>
            TempPath
        }
    }
}
