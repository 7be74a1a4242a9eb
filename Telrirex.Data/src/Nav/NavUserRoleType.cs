namespace Telrirex.Data.Nav
{
    /// <summary>
    /// The account a remote NAV service call runs under, sent to the service as a number.
    /// </summary>
    internal enum NavUserRoleType
    {
        Windows = 0,
        IIS = 1
    }
}
