namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    /// <summary>
    /// The sign-in choices the installer offers, kept by name in the "AuthenticationType" engine
    /// variable. Windows-only, Office 365, single sign-on with Office 365, Azure Active Directory,
    /// claims, or the product's own accounts (unauthenticated by Windows).
    /// </summary>
    internal enum ServiceAuthenticationType
    {
        WindowsOnly,
        Office365,
        SingleSignOn,
        ActiveDirectory,
        Claims,
        Unauthenticated,
    }
}
