namespace Telrirex.Excel.Shared.Enums
{
    /// <summary>
    /// Type of worksheet marked by Designer
    /// </summary>
    internal enum JetWorksheetTypes
    {
        /// <summary>
        /// All Worksheets
        /// </summary>
        All,

        /// <summary>
        /// Worksheet is a report
        /// </summary>
        Report,

        /// <summary>
        /// Worksheet is user data
        /// </summary>
        UserData
    }
}
