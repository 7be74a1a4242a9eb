/*
 * Reads request settings on the service side directly from the incoming SOAP headers of the
 * current WCF operation, mirroring the values NavDataServiceClientMessageInspector writes. Nothing
 * is cached: each property access reads OperationContext.Current's headers again, so values follow
 * the message being handled. Outside an operation, every header-backed property throws
 * InvalidOperationException. TenantId and DatabaseIsBusinessCentral are instead plain settable
 * values held on the thread's instance.
 */
using System;
using System.ServiceModel;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Shared.CustomContexts
{
    internal class NavServiceDataSourceContext : ServiceDataSourceContextBase, INavDataSourceContext, IDataSourceContext
    {
        /// <summary>
        /// One instance per thread, created lazily by Current. Only TenantId and
        /// DatabaseIsBusinessCentral carry state, so those two persist on a thread across
        /// operations until reassigned.
        /// </summary>
        [ThreadStatic]
        private static NavServiceDataSourceContext myCurrent;

        public static NavServiceDataSourceContext Current => myCurrent ?? (myCurrent = new NavServiceDataSourceContext());

        /// <summary>
        /// With ?. the int result becomes int?, so ?? throws only when there is no
        /// OperationContext. A missing header makes GetHeader itself throw a
        /// MessageHeaderException.
        /// </summary>
        public int LCID =>
            OperationContext.Current?.IncomingMessageHeaders.GetHeader<int>("LCID", SchemaNamespaces.GeneralHeaders) ?? throw new InvalidOperationException(InvalidOperationMessage);

        public int DropFormat => OperationContext.Current?.IncomingMessageHeaders.GetHeader<int>("DropFormat", SchemaNamespaces.GeneralHeaders) ?? throw new InvalidOperationException(InvalidOperationMessage);

        public int UserRoleType => OperationContext.Current?.IncomingMessageHeaders.GetHeader<int>("UserRoleType", SchemaNamespaces.GeneralHeaders) ?? throw new InvalidOperationException(InvalidOperationMessage);

        /// <summary>
        /// String headers use an explicit null check instead of ??, because a header present with a
        /// null value would otherwise be mistaken for a missing context.
        /// </summary>
        public string NavUserId => OperationContext.Current == null ? throw new InvalidOperationException(InvalidOperationMessage) : OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("NavUserId", SchemaNamespaces.GeneralHeaders);

        public string NavPassword => OperationContext.Current == null ? throw new InvalidOperationException(InvalidOperationMessage) : OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("NavPassword", SchemaNamespaces.GeneralHeaders);

        public int DrilldownType => OperationContext.Current?.IncomingMessageHeaders.GetHeader<int>("DrilldownType", SchemaNamespaces.GeneralHeaders) ?? throw new InvalidOperationException(InvalidOperationMessage);

        public string Domain => OperationContext.Current == null ? throw new InvalidOperationException(InvalidOperationMessage) : OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("Domain", SchemaNamespaces.GeneralHeaders);

        public string UserId => OperationContext.Current == null ? throw new InvalidOperationException(InvalidOperationMessage) : OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("UserId", SchemaNamespaces.GeneralHeaders);

        public string Password => OperationContext.Current == null ? throw new InvalidOperationException(InvalidOperationMessage) : OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("Password", SchemaNamespaces.GeneralHeaders);

        /// <summary>
        /// Uses the constant from NavClientDataSourceContext, so the name read here is the one the
        /// client inspector writes.
        /// </summary>
        public int ClientCultureLCID => OperationContext.Current?.IncomingMessageHeaders.GetHeader<int>(NavClientDataSourceContext.ClientCultureLCIDSoapHeader, SchemaNamespaces.GeneralHeaders) ?? throw new InvalidOperationException(InvalidOperationMessage);

        /// <summary>
        /// Not taken from headers; they hold whatever was last assigned on this thread's instance.
        /// </summary>
        public string TenantId { get; set; }
        public bool DatabaseIsBusinessCentral { get; set; }

        private NavServiceDataSourceContext()
        {
        }
    }
}
