/*
 * Runs the connection test shared by remote-service data sources. It clears the temporary
 * certificates, enables TLS 1.2 and 1.3, and sets the service point for the server's https address
 * to keep no idle connection, then runs the base test. Afterwards it copies the allowed
 * certificate thumbprint into the connection page when there is one. A malformed server address
 * becomes a BelroTiaException.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using Telrirex.Data.Shared;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal abstract class RemoteServiceViewModelBase : DataSourceViewModel
    {
        private IRemoteDataSourceInfo RemoteDataSourceInfo => Info as IRemoteDataSourceInfo;


        protected RemoteServiceViewModelBase(IRemoteDataSourceInfo info) : base(info as DataSourceInfo) { }


        protected override void TestConnection(Stopwatch stopWatch)
        {
            try
            {
                RemoteDataSourceInfo.TemporaryCertificates.Clear();

                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
                // A MaxIdleTime of zero keeps no idle connection to this endpoint for reuse. A
                // server or port that does not form a valid URI throws UriFormatException here.
                ServicePointManager.FindServicePoint(new Uri($"https://{RemoteDataSourceInfo.Server.Value}:{RemoteDataSourceInfo.Port.Value}")).MaxIdleTime = 0;

                base.TestConnection(stopWatch);

                RemoteServiceConnectionViewModel connectionViewModel = null;

                if (Pages.FirstOrDefault(page => page is RemoteServiceConnectionViewModel) is RemoteServiceConnectionViewModel vm)
                {
                    connectionViewModel = vm;
                }

                if (connectionViewModel == null)
                {
                    return;
                }

                connectionViewModel.AllowedCertificateThumbprint.Value = RemoteDataSourceInfo.AllowedCertificateThumbprint;
            }
            catch (UriFormatException)
            {
                throw new BelroTiaException(string.Format(StringResources.InvalidServerMessage, RemoteDataSourceInfo.Server));
            }
        }
    }
}
