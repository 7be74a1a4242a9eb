/*
 * Exposes client details carried as SOAP headers on the current WCF operation: session, machine,
 * version, application identifier, culture and time zone offset. One instance is created lazily
 * per thread. Unlike the data source contexts, a missing header does not throw. FindHeader returns
 * the type's default, so callers get null for strings, 0 for ints and an empty Guid for the
 * session.
 */
using System;
using System.ServiceModel;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Shared.CustomContexts
{
    internal class SoapDispatchContext
    {
        [ThreadStatic]
        private static SoapDispatchContext myCurrent;

        public static SoapDispatchContext Current => myCurrent ?? (myCurrent = new SoapDispatchContext());

        /// <summary>
        /// Throws only when there is no operation at all. A message without this header yields
        /// default(Guid) rather than an error.
        /// </summary>
        public Guid SessionId => OperationContext.Current == null ? throw new InvalidOperationException("No operating context exists.") : FindHeader<Guid>("sessionIdentifier", SchemaNamespaces.GeneralHeaders);

        public string ClientMachineName => OperationContext.Current == null ? throw new InvalidOperationException("No operating context exists.") : FindHeader<string>("machine", SchemaNamespaces.GeneralHeaders);

        public string ClientVersion => OperationContext.Current == null ? throw new InvalidOperationException("No operating context exists.") : FindHeader<string>("version", SchemaNamespaces.GeneralHeaders);

        public string ClientSku => OperationContext.Current == null ? throw new InvalidOperationException("No operating context exists.") : FindHeader<string>("applicationIdentifier", SchemaNamespaces.GeneralHeaders);

        public int ClientCultureLcid => OperationContext.Current == null ? throw new InvalidOperationException("No operating context exists.") : FindHeader<int>("culture", SchemaNamespaces.GeneralHeaders);

        public int ClientTimezoneOffset => OperationContext.Current == null ? throw new InvalidOperationException("No operating context exists.") : FindHeader<int>("timezoneOffset", SchemaNamespaces.GeneralHeaders);

        private SoapDispatchContext()
        {
        }

        /// <summary>
        /// MessageHeaders.FindHeader returns -1 when no header matches, so this index test avoids
        /// the exception GetHeader would raise. Every caller checks OperationContext.Current first,
        /// which is why it is not rechecked here.
        /// </summary>
        private T FindHeader<T>(string name, string ns)
        {
            var headerIndex = OperationContext.Current.IncomingMessageHeaders.FindHeader(name, ns);

            return headerIndex >= 0 ? OperationContext.Current.IncomingMessageHeaders.GetHeader<T>(name, ns) : default(T);
        }
    }
}
