/*
 * Holds the reporting service's name as a single constant.
 */
namespace SelviZa.Stelvio.Reporting.Grpc.Common
{
    public static class ReportingServiceConstants
    {
        public const string SERVICE_NAME = "Reporting";
    }
}
