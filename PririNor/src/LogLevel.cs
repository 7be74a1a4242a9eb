namespace PririNor
{
    /// <summary>
    /// How much LogBuilder records: an entry is kept when its priority is at or below the log's
    /// level. None entries are kept by any active log; CrashAnalysis also echoes to the console.
    /// </summary>
    internal enum LogLevel
    {
        None = 0,
        All = 1,
        CrashAnalysis = 2
    }
}
