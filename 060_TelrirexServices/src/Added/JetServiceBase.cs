namespace Telrirex.Services
{
    /// <summary>
    /// Base of the SOAP services.
    /// </summary>
    internal abstract class JetServiceBase
    {
    }
}
