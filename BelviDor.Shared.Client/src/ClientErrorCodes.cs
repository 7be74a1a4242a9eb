/*
 * Holds the client-side error code used when the service cannot be reached.
 */
namespace BelviDor.Shared.Client
{
    public static class ClientErrorCodes
    {
        public const int ServiceTierNotRunning = 119;
    }
}
