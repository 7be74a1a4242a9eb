/*
 * Holds one constant, the dotted name of the data-access service.
 */
namespace SelviZa.Stelvio.Reporting.Grpc.Common
{
    public static class ServiceNames
    {
        public const string DATA_ACCESS = "selviZa.stelvio.reporting.DataAccess";
    }
}
