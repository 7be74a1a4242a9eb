/*
 * On the client side, stamps every outgoing request with five headers in SoapContext.SoapNamespace
 * that describe the caller: machine name, this assembly's version, an application identifier
 * derived from the process name, the UI culture's LCID and the local UTC offset in minutes. Each
 * header is rebuilt per request, so a change of culture or time zone shows up on the next call.
 * Replies are left as they are, and BeforeSendRequest returns null, so no correlation state is
 * passed along.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Telrirex.Services.Shared.CustomContexts;

namespace Telrirex.Services.Shared.MessageInspectors
{
    class SoapClientMessageInspector : IClientMessageInspector
    {
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {

        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            request.Headers.Add(GetMachineNameHeader());
            request.Headers.Add(GetVersionHeader());
            request.Headers.Add(GetApplicationIdentifierHeader());
            request.Headers.Add(GetCultureHeader());
            request.Headers.Add(GetTimezoneOffsetHeader());
            return null;
        }

        private MessageHeader GetMachineNameHeader()
        {
            var hdr = new MessageHeader<string>(Environment.MachineName);
            return hdr.GetUntypedHeader("machine",
                SoapContext.SoapNamespace);
        }

        private MessageHeader GetVersionHeader()
        {
            // GetExecutingAssembly is the assembly containing this inspector, not the host
            // executable.
            var hdr = new MessageHeader<string>(Assembly.GetExecutingAssembly().GetName().Version.ToString());
            return hdr.GetUntypedHeader("version",
                SoapContext.SoapNamespace);
        }

        private MessageHeader GetApplicationIdentifierHeader()
        {
            // Processes matching none of the case-sensitive prefixes keep the default
            // "Essentials"; a process named "w3wp" gives "Mobile Client". These three strings are
            // the SKUs that SoapDispatchMessageInspector switches on.
            var applicationIdentifier = "Essentials";
            var processName = Process.GetCurrentProcess().ProcessName;
            if (processName.StartsWith("Telrirex.Configuration.Console"))
            {
                applicationIdentifier = "Admin Console";
            }
            else if (processName.StartsWith("EXCEL"))
            {
                applicationIdentifier = "Essentials";
            }
            else if (processName.StartsWith("w3wp"))
            {
                applicationIdentifier = "Mobile Client";
            }
            var hdr = new MessageHeader<string>(applicationIdentifier);
            return hdr.GetUntypedHeader("applicationIdentifier",
                SoapContext.SoapNamespace);
        }

        private MessageHeader GetCultureHeader()
        {
            // Sent as the numeric LCID rather than as a culture name.
            var hdr = new MessageHeader<int>(CultureInfo.CurrentUICulture.LCID);
            return hdr.GetUntypedHeader("culture",
                SoapContext.SoapNamespace);
        }

        private MessageHeader GetTimezoneOffsetHeader()
        {
            // The offset is taken for the current instant, so it includes any daylight saving now
            // in effect, and it is truncated to whole minutes: UTC+05:30 gives 330 and UTC−08:00
            // gives −480.
            var hdr = new MessageHeader<int>((int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes);
            return hdr.GetUntypedHeader("timezoneOffset",
                SoapContext.SoapNamespace);
        }
    }
}
