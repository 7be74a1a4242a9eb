/*
 * Service-side warehouse settings: each property reads a SOAP header from the current WCF
 * operation, so values follow whatever message is being handled. DataSourceName, DefaultCompany,
 * CurrentCompany and the display flags come from ServiceDataSourceContextBase. Outside an
 * operation, every property throws InvalidOperationException. Inside one, a header that is not
 * present makes GetHeader throw a MessageHeaderException.
 */
using System;
using System.ServiceModel;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Shared.CustomContexts
{
    internal class WarehouseServiceDataSourceContext : ServiceDataSourceContextBase, IWarehouseDataSourceContext, IDataSourceContext
    {
        /// <summary>
        /// Unlike the Nav contexts, this field is not ThreadStatic, so all threads share one
        /// instance. The instance holds no per-request fields, because every property reads
        /// OperationContext.Current.
        /// </summary>
        private static WarehouseServiceDataSourceContext myCurrent;

        public static WarehouseServiceDataSourceContext Current => myCurrent ?? (myCurrent = new WarehouseServiceDataSourceContext());

        /// <summary>
        /// For bool headers, ?. makes the result nullable, so ?? throws only when there is no
        /// operation context.
        /// </summary>
        public bool FriendlyNames => OperationContext.Current?.IncomingMessageHeaders.GetHeader<bool>("FriendlyNames", SchemaNamespaces.GeneralHeaders)
                                     ?? throw new InvalidOperationException(InvalidOperationMessage);

        public string FriendlyGroupName => OperationContext.Current == null
                                           ? throw new InvalidOperationException(InvalidOperationMessage)
                                           : OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("FriendlyGroupName", SchemaNamespaces.GeneralHeaders);

        /// <summary>
        /// The header is deserialized straight into the SchemaObjectDisplayFormat enum. As with the
        /// bools, ?? reacts only to a missing context.
        /// </summary>
        public SchemaObjectDisplayFormat FriendlyNameDisplayFormat => OperationContext.Current?.IncomingMessageHeaders.GetHeader<SchemaObjectDisplayFormat>("FriendlyNameDisplayFormat", SchemaNamespaces.GeneralHeaders)
                                                               ?? throw new InvalidOperationException(InvalidOperationMessage);

        public bool ShowBinaryFieldsInDrilldown => OperationContext.Current?.IncomingMessageHeaders.GetHeader<bool>("ShowBinaryFieldsInDrilldown", SchemaNamespaces.GeneralHeaders)
                                             ?? throw new InvalidOperationException(InvalidOperationMessage);

        /// <summary>
        /// Credential headers use an explicit null check, so a header sent with a null value comes
        /// back as null instead of being taken for a missing context.
        /// </summary>
        public string UserId => OperationContext.Current == null
                                ? throw new InvalidOperationException(InvalidOperationMessage)
                                : OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("UserId", SchemaNamespaces.GeneralHeaders);

        public string Password => OperationContext.Current == null
                                  ? throw new InvalidOperationException(InvalidOperationMessage)
                                  : OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("Password", SchemaNamespaces.GeneralHeaders);

        public string Domain => OperationContext.Current == null
                                  ? throw new InvalidOperationException(InvalidOperationMessage)
                                  : OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("Domain", SchemaNamespaces.GeneralHeaders);

        private WarehouseServiceDataSourceContext()
        {
        }
    }
}
