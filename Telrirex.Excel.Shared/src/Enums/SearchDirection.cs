namespace Telrirex.Excel.Shared.Enums
{
    /// <summary>
    /// Values used as arguments in certain range methods to signify the direction in which to search.
    /// </summary>
    internal enum SearchDirection
    {
        /// <summary>
        /// Values are bit flags, 1 and 2.
        /// </summary>
        AcrossRows = 0x1,
        DownColumns = 0x2
    }
}
