/*
 * Supplies the header-backed properties shared by the service-side data source contexts. Each is
 * read from the current WCF operation's incoming message in the GeneralHeaders namespace, fresh on
 * every access. Every getter throws InvalidOperationException with InvalidOperationMessage when
 * called outside an operation.
 */
using System;
using System.ServiceModel;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Shared.CustomContexts
{
    internal abstract class ServiceDataSourceContextBase : IDataSourceContext
    {
        /// <summary>
        /// Protected, so derived contexts throw this same message from their own header properties.
        /// </summary>
        protected const string InvalidOperationMessage =
            "This context is only available within a service operating in a valid OperationContext.";

        public string DataSourceName =>
            OperationContext.Current == null
                ? throw new InvalidOperationException(InvalidOperationMessage)
                : OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("DataSourceName", SchemaNamespaces.GeneralHeaders);

        public string DefaultCompany =>
            OperationContext.Current == null
                ? throw new InvalidOperationException(InvalidOperationMessage)
                : OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("DefaultCompany", SchemaNamespaces.GeneralHeaders);

        /// <summary>
        /// For bool headers, ?. makes the result bool?, so ?? fires only for a missing context. An
        /// absent header makes GetHeader throw instead.
        /// </summary>
        public bool DisplayRecordCount =>
            OperationContext.Current?.IncomingMessageHeaders.GetHeader<bool>("DisplayRecordCount", SchemaNamespaces.GeneralHeaders)
            ?? throw new InvalidOperationException(InvalidOperationMessage);

        public bool DisplayEmptyTables =>
            OperationContext.Current?.IncomingMessageHeaders.GetHeader<bool>("DisplayEmptyTables", SchemaNamespaces.GeneralHeaders)
            ?? throw new InvalidOperationException(InvalidOperationMessage);

        public string CurrentCompany =>
            OperationContext.Current == null
                ? throw new InvalidOperationException(InvalidOperationMessage)
                : OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("CurrentCompany", SchemaNamespaces.GeneralHeaders);
    }
}
