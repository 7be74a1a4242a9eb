/*
 * On the service side, checks each incoming request's client version and SKU, read from
 * SoapDispatchContext.Current, against this assembly's version, and rejects mismatches by throwing
 * a fault carrying IncompatibleClientForServiceFault. Accepted requests then run under the
 * client's culture when a non-zero LCID is supplied. BeforeSendReply puts back the cultures
 * captured when the inspector was created, and the restore applies to whichever thread runs it.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Telrirex.Services.Shared.CustomContexts;

namespace Telrirex.Services.Shared.MessageInspectors
{
    class SoapDispatchMessageInspector : IDispatchMessageInspector
    {
        /// <summary>
        /// Captured once, from the thread that constructs the inspector, not per request.
        /// </summary>
        private readonly CultureInfo myDefaultCulture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo myDefaultUiCulture = Thread.CurrentThread.CurrentUICulture;

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            var minClientVersion = new Version(15, 1);
            var clientVersion = SoapDispatchContext.Current.ClientVersion;
            // An empty or whitespace version becomes null and is rejected below; a non-empty
            // string that is not a valid version makes the Version constructor throw.
            var clientVersionNumber = !string.IsNullOrWhiteSpace(clientVersion) ? new Version(clientVersion) : null;
            var clientSku = SoapDispatchContext.Current.ClientSku;
            var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;

            if (clientVersionNumber == null || string.IsNullOrWhiteSpace(clientSku))
            {
                // A missing version or SKU is rejected with an empty client-version string in the
                // fault.
                throw new FaultException<IncompatibleClientForServiceFault>(new IncompatibleClientForServiceFault(assemblyVersion.ToString(), string.Empty));
            }

            switch (clientSku)
            {
                case "Admin Console":
                case "Essentials":
                    if (clientVersionNumber.CompareTo(minClientVersion) < 0 && clientVersionNumber.CompareTo(assemblyVersion) != 0)
                    {
                        throw new FaultException<IncompatibleClientForServiceFault>(new IncompatibleClientForServiceFault(assemblyVersion.ToString(), clientVersionNumber.ToString()));
                    }
                    break;
                // Version treats missing parts as lower than zero, so a client sending "16.0" does
                // not equal server 16.0.0.0. SKUs other than these three pass with no version
                // check.
                case "Mobile Client":
                //Client version should be same as the server version
                    if (clientVersionNumber.CompareTo(assemblyVersion) != 0)
                    {
                        throw new FaultException<IncompatibleClientForServiceFault>(new IncompatibleClientForServiceFault(assemblyVersion.ToString(),clientVersionNumber.ToString()));
                    }
                    break;
            }

            var lcid = SoapDispatchContext.Current.ClientCultureLcid;
            // An LCID of 0 leaves the thread's culture as it is; an unknown non-zero LCID makes
            // CultureInfo throw.
            if (lcid != 0)
            {
                var culture = new CultureInfo(lcid);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // Restores the cultures captured at construction so the client's culture does not
            // carry over to later work on this thread.
            Thread.CurrentThread.CurrentCulture = myDefaultCulture;
            Thread.CurrentThread.CurrentUICulture = myDefaultUiCulture;
        }
    }
}
