/*
 * Enumerates three host service kinds: replication, reporting and data access.
 */
namespace SelviZa.Stelvio.Core.Utils
{
    public enum HostServiceType
    {
        Replication,
        Reporting,
        DataAccess
    }
}
