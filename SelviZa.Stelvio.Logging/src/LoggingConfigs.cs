/*
 * Returns the text of a logging configuration JSON file embedded in this assembly. The file is
 * found by a manifest resource name built from the assembly name, the configs folder and the file
 * name.
 */
using System.IO;
using System.Reflection;
using System.Text;

namespace SelviZa.Stelvio.Logging
{
    public static class LoggingConfigs
    {
        public const string ACTIVITY_LOGGER_CONFIG_FILE_NAME = "activityLogConfig.json";

        public const string CONFIG_DIRECTORY_PATH = "configs";
        public const string EVENT_LOGGER_CONFIG_FILE_NAME = "eventLogConfig.json";

        public static string GetConfigFileNameJson(string configFileName)
        {
            var executingAssembly = Assembly.GetAssembly(typeof(LoggingConfigs));
            // For an assembly named A, eventLogConfig.json is looked up as
            // A.configs.eventLogConfig.json.
            var resource = $"{executingAssembly.GetName().Name}.{CONFIG_DIRECTORY_PATH}.{configFileName}";
            // An unknown name gives a null stream, and the StreamReader constructor then throws
            // ArgumentNullException.
            var resourceStream = executingAssembly.GetManifestResourceStream(resource);

            using (var streamReader = new StreamReader(resourceStream, Encoding.UTF8))
            {
                return streamReader.ReadToEnd();
            }
        }
    }
}
