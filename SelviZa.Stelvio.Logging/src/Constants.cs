/*
 * Names the folder, under the application path, that holds log files.
 */
namespace SelviZa.Stelvio.Logging
{
    public static class Constants
    {
        public static string LogsDirectoryName { get; } = "logs";
    }
}
