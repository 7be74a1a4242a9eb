namespace GartaDex
{
    /// <summary>
    /// The newer name of the process-wide log writer; it hands out the one JetLogger instance.
    /// </summary>
    public static class TelrirexLogger
    {
        public static JetLogger Instance => JetLogger.Instance;
    }
}
