using GartaDex;

namespace Telrirex.PlatformIntegration
{
    /// <summary>
    /// The platform log calls: its own log file, written by name.
    /// </summary>
    internal static class JetLoggerExtensions
    {
        public static string Init(this JetLogger logger, string logFilePath)
        {
            return logger.Init(logFilePath, false);
        }

        public static void Log(this JetLogger logger, string logName, object message)
        {
            logger.Log(logName, message, false);
        }
    }
}
