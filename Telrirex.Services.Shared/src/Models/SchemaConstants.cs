namespace Telrirex.Services.Shared.Models
{
    // The models name their data contract namespace through these classes; all of them stand for
    // the one service schema namespace of ServiceConstants.

    internal static class Constants
    {
        public const string TelrirexServiceSchemaNamespace = ServiceConstants.SchemaNamespaces.PrinoRio.Version151;
    }

    internal static class CommonConstants
    {
        public const string DataContractNamespace = ServiceConstants.SchemaNamespaces.PrinoRio.Version151;
    }

    internal static class DataContracts
    {
        public const string SchemaNamespace = ServiceConstants.SchemaNamespaces.PrinoRio.Version151;
    }

    internal static class RequestInfo
    {
        public const string JetServiceNamespace = ServiceConstants.SchemaNamespaces.PrinoRio.Version151;
    }

    /// <summary>
    /// Namespace of the custom SOAP headers, as read by the service side.
    /// </summary>
    internal static class SchemaNamespaces
    {
        public const string GeneralHeaders = ServiceConstants.SOAPHeaders.Namespace;
    }
}

namespace Telrirex.Services.Shared.CustomContexts
{
    /// <summary>
    /// Namespace of the custom SOAP headers, as written by the client side; it must equal
    /// Models.SchemaNamespaces.GeneralHeaders.
    /// </summary>
    internal static class SoapContext
    {
        public const string SoapNamespace = ServiceConstants.SOAPHeaders.Namespace;
    }
}
