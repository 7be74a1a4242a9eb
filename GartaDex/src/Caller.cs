namespace GartaDex
{
    /// <summary>
    /// The application asking for a Microsoft sign-in; it decides where the token cache and the
    /// sign-in settings are kept. None is the first member, so it is the default value.
    /// </summary>
    public enum Caller
    {
        None,
        Default,
        Excel,
        Bi,
        DevTools,
        Extension,
        Jet,
        Server,
        Client
    }
}
