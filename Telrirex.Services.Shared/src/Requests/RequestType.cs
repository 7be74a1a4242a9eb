namespace Telrirex.Services.Shared.Requests
{
    /// <summary>
    /// Requests the scheduler writes, as an int, to the pipe of the Excel add-in that started it.
    /// </summary>
    public enum RequestType
    {
        GetActiveWorkbook,
        CloseScheduler
    }
}
