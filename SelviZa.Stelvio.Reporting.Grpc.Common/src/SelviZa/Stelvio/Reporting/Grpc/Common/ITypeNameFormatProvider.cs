/*
 * Contract for looking up a format string by type name.
 */
namespace SelviZa.Stelvio.Reporting.Grpc.Common
{
    public interface ITypeNameFormatProvider
    {
        string GetFormat(string typeName);
    }
}
